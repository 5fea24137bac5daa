/*
 * Walks a tree or forest depth-first without recursion, yielding each node before its children.
 */
namespace MelraLin.Video.GenICam.GenApi;

using System;
using System.Collections.Generic;

public static class EnumerableExtensions
    {
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> childSelector)
        {
            var stack = new Stack<T>(items);
            while (stack.Count != 0)
            {
                var next = stack.Pop();
                yield return next;
                // Children are pushed in order, so the last child (and the last root) is yielded
                // first.
                foreach (var child in childSelector(next))
                    stack.Push(child);
            }
        }
    }
