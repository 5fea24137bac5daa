/*
 * Exposes a settable analysis mode; its owner must dispose it.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces;
public interface IAnalysisModeVM : IDisposable
{
    AnalysisModeEnum           Mode                    { get; set; }
}
