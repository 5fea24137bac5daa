/*
 * Records the product chosen at construction and copies every value published on Product into the
 * static ProductInformation fields, through a subscription that lives until Dispose.
 */
using System.Reactive.Subjects;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Model;

public sealed class ProductModel : IProductModel, IDisposable
{
    private readonly DisposableGroup _subs = new();

    private bool _isDisposed;

    public ProductModel(MotionCatalystLicense.LicenseProducts productType)
    {
        ProductType = productType;
        // Subscribing to a BehaviorSubject delivers its current value at once. SetProduct
        // therefore runs first with MotionCatalyst and then with productType from OnNext, leaving
        // ProductInformation set to productType.
        Product = new BehaviorSubject<MotionCatalystLicense.LicenseProducts>(MotionCatalystLicense.LicenseProducts.MotionCatalyst);
        _subs.Add(Product.Subscribe(SetProduct));
        Product.OnNext(productType);
    }

    public BehaviorSubject<MotionCatalystLicense.LicenseProducts> Product { get; }

    public MotionCatalystLicense.LicenseProducts ProductType { get; }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The flag is set in finally, so a second Dispose returns early even if the first one
        // threw.
        try
        {
            _subs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void SetProduct(MotionCatalystLicense.LicenseProducts product)
    {
        ProductInformation.ProductName = MotionCatalystLicense.ProductEnumToName(product);
        ProductInformation.ProductEnumValue = (int)product;
    }
}
