/*
 * Typed shortcuts over IGenApiDescription.Get<T>: each method fixes the node interface type, so
 * callers write GetFloat(name) instead of Get<IFloatType>(name). With GenApiDescriptionBase as the
 * implementation, a missing name throws GenICamNodeNotFoundException and a node of another type
 * throws InvalidOperationException.
 */
namespace MelraLin.Video.GenICam;

public static class GenApiDescriptionExtensions
{
    /// <summary>
    /// Asks for the common node interface, so any registered node matches and only an absent name
    /// fails.
    /// </summary>
    public static GenApi.INodeAttributeTemplate Get(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.INodeAttributeTemplate>(name);

    public static GenApi.IBooleanType GetBoolean(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IBooleanType>(name);

    public static GenApi.ICommandType GetCommand(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.ICommandType>(name);

    public static GenApi.IConverterType GetConverter(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IConverterType>(name);

    public static GenApi.IEnumerationType GetEnumeration(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IEnumerationType>(name);

    public static GenApi.IFloatType GetFloat(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IFloatType>(name);

    public static GenApi.IIntegerType GetInteger(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IIntegerType>(name);

    /// <summary>
    /// None of these shortcuts has a non-throwing form. Callers that expect a node may be absent
    /// use TryGet&lt;T&gt; on the description, which returns null instead.
    /// </summary>
    public static GenApi.IIntRegType GetIntReg(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IIntRegType>(name);

    /// <summary>
    /// SwissKnife and IntSwissKnife are separate lookups, because a name is matched against the
    /// interface asked for, not against the list it was read from.
    /// </summary>
    public static GenApi.IIntSwissKnifeType GetIntSwissKnife(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IIntSwissKnifeType>(name);

    public static GenApi.ISwissKnifeType GetSwissKnife(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.ISwissKnifeType>(name);

    public static GenApi.IRegisterType GetRegister(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IRegisterType>(name);

    public static GenApi.IFloatRegType GetFloatReg(this GenApi.IGenApiDescription genApiDescription, string name)
        => genApiDescription.Get<GenApi.IFloatRegType>(name);
}
