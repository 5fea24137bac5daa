/*
 * Declares the callback for deleting a session or group session; either id may be null.
 */
using System.Linq.Expressions;

namespace TelnoRen.ViewModel.Analysis;

public delegate void DeleteSessionAction(int? sessionId, int? groupSessionId);
