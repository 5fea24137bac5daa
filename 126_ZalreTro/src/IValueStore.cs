/// <summary>
/// Stores objects, optionally under a name, and retrieves a stored object.
/// </summary>
internal interface IValueStore
{
    void Store(object value);

    void StoreNamed(object value, string name);

    object Retrieve();
}
