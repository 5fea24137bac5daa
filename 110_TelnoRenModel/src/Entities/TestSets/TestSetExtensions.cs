/*
 * Reads and writes test sets through the context: lookups by id, a listing that loads each set's
 * activities, saves that trim the name and description, an update that applies a caller's action,
 * deletion, and replacement of a set's activity list. The id-based update, delete and replace
 * methods return quietly when no set matches.
 */
namespace TelnoRen.Model.Entities.TestSets;

using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.TestSets;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MotionCatalyst.Logging;
using Microsoft.EntityFrameworkCore;

public static class TestSetExtensions
{
    public static TestSet? GetTestSet(this IScDbContext context, int testSetId)
    {
        return context.TestSets.FirstOrDefault(x => x.Id == testSetId);
    }

    public static TestSet[] GetAllTestSets(this IScDbContext context)
    {
        // Activities are eagerly loaded here, unlike GetTestSet, which queries without an Include.
        return context.TestSets.Include(x => x.Activities).ToArray();
    }

    public static TestSet SaveTestSet(this IScDbContext context, TestSet testSet)
    {
        // Both strings must be non-null, because Trim is called on each before saving.
        testSet.Description = testSet.Description.Trim();
        testSet.Name = testSet.Name.Trim();
        context.TestSets.UpsertAndSaveChanges(testSet);
        return testSet;
    }

    /// <summary>
    /// Update testset, if found, with updated function and save the changes
    /// </summary>
    public static void UpdateTestSet(this IScDbContext context, int testSetId, Action<TestSet> updateFunc)
    {
        ArgumentNullException.ThrowIfNull(updateFunc);
        var set = context.TestSets.Find(testSetId);
        if (set is null) return;
        updateFunc(set);
        context.TestSets.UpsertAndSaveChanges(set);
        Log.Model.Debug($"TestSet #{testSetId} updated.");
    }

    /// <summary>
    /// Delete the testset with provided identifier.
    /// </summary>
    public static void DeleteTestSet(this IScDbContext context, int testSetId)
    {
        var set = context.GetTestSet(testSetId);
        if (set is null) return;
        context.TestSets.RemoveAndSaveChanges(set);
    }

    public static void SetActivitiesIntoTestSet(this IScDbContext context, int testSetId, List<(ActivityEnum activity, int testOrder)> activities)
    {
        var testSet = context.GetTestSet(testSetId);
        if (testSet is null) return;
        // The collection is copied first because removing items while enumerating it directly
        // would invalidate the enumerator.
        foreach (var testSetActivity in testSet.Activities.ToList())
        {
            testSet.Activities.Remove(testSetActivity);
        }

        // The emptied set is saved before the new activities are added, so removing the old rows
        // and inserting the new ones happen in separate saves.
        context.TestSets.UpsertAndSaveChanges(testSet);
        
        foreach (var activity in activities)
        {
            testSet.Activities.Add(new TestSetActivity
            {
                Activity = activity.activity,
                TestSet = testSet,
                TestOrder = activity.testOrder
            });
        }
        context.TestSets.UpdateAndSaveChanges(testSet);
        Log.Model.Debug($"Updated list of activities in TestSet # {testSetId}");
    }
}
