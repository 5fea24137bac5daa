/*
 * Publishes default to a BehaviorSubject of disposable values, then disposes the previous value,
 * so subscribers move off it before disposal; a null subject is ignored.
 */
using System;
using System.Reactive.Subjects;

namespace MelraLin.Utils.Extensions {
    public static class BehaviorSubjectExtensions {
        public static void NullAndDisposeValue<T>(this BehaviorSubject<T> behaviorSubject) where T : IDisposable {
            if (behaviorSubject == null) {
                return;
            }

            var v = behaviorSubject.Value;
            behaviorSubject.OnNext(default(T));
            if (v != null) {
                v.Dispose();
            }
        }
    }
}
