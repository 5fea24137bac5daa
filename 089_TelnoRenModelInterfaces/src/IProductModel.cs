/*
 * Holds the current product as a subject and as a value, and lets callers set it.
 */
using System;
using System.Reactive.Subjects;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;

namespace TelnoRen.Model.Interfaces;

public interface IProductModel : IDisposable
{
    BehaviorSubject<LicenseProducts> Product { get; }
    LicenseProducts ProductType { get; }
    void SetProduct(LicenseProducts product);
}
