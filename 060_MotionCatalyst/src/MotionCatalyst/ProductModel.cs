/*
 * Keeps the static ProductInformation name and enum value in step with the Product subject. The
 * constructor seeds the subject with MotionCatalyst and subscribes SetProduct, which the subject
 * calls at once with that seed. It then pushes productType, so for another product
 * ProductInformation is written twice and ends at that product. Every later OnNext writes it
 * again.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Installation.Info;

namespace MotionCatalyst;

public sealed class ProductModel : IProductModel
{
    private bool _isDisposed;

    private readonly CompositeDisposable _subs = new CompositeDisposable();

    public ProductModel( MotionCatalystLicense.LicenseProducts productType )
    {
        ProductType = productType;

        Product = new BehaviorSubject<MotionCatalystLicense.LicenseProducts>( MotionCatalystLicense.LicenseProducts.MotionCatalyst );

        _subs.Add( Product.Subscribe( SetProduct ) );

        Product.OnNext( productType );
    }

    public BehaviorSubject<MotionCatalystLicense.LicenseProducts> Product { get; }

    public MotionCatalystLicense.LicenseProducts ProductType { get; }

    public void Dispose()
    {
        if( _isDisposed ) return;

        try
        {
            // Ends the SetProduct subscription; values pushed to Product afterwards no longer
            // reach ProductInformation.
            _subs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void SetProduct( MotionCatalystLicense.LicenseProducts product )
    {
        ProductInformation.ProductName      = MotionCatalystLicense.ProductEnumToName( product );
        ProductInformation.ProductEnumValue = (int)product;
    }
}
