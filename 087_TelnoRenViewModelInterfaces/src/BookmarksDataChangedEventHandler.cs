/*
 * Signature for bookmark-data change notifications: it passes a view port, the take and total
 * durations, and the bookmarks as (name, time) pairs.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces;




public delegate void BookmarksDataChangedEventHandler(MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort viewPort,
                                                      TimeSpan takeDuration,
                                                      TimeSpan totalDuration,
                                                      IEnumerable<(string name, TimeSpan time)> bookmarks);
