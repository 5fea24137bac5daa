using System;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
///  Base class for input resource descriptors used in shader passes.
/// </summary>
/// <remarks>
///     <para>
///     This is a base class for all input resource descriptors that can be used as an input to a
///     <see cref="IEffectPassDxShader"/> which in turn feeds the input into
///     <code>IEffectPassDxShaderWithInputResources.PixelShaderResources/VertexShaderResources/ComputeShaderResources</code>.
///     </para>
///     <para>
///     This input resource system creates an abstract description of the resource layout and the input resource, it can
///     be a texture or a buffer. Thus making it a bit easier to create input resources than directly creating them
///     with D3D.
///     </para>
/// </remarks>
public abstract class InputResourceDescriptor
{
    /// <summary>
    /// Creates the underlying <see cref="Resource"/>.
    /// </summary>
    /// <remarks>
    /// Users of <see cref="InputResourceDescriptor" /> is responsible for disposing <see cref="Resource"/>.
    /// </remarks>
    public abstract Resource CreateResource( Device device );

    /// <summary>
    /// Creates a default <see cref="ShaderResourceView"/> for the <see cref="Resource"/>.
    /// </summary>
    /// <remarks>
    /// Users of <see cref="InputResourceDescriptor" /> is responsible for disposing returned <see cref="ShaderResourceView"/>,
    /// this method can be overridden in inherited classes to generate custom <see cref="ShaderResourceView"/>s.
    /// </remarks>
    public virtual ShaderResourceView CreateDefaultResourceView( Device device, Resource resource )
    {
        // Resource ownership passes to the caller; the view refers to the resource but does not
        // keep it alive.
        ArgumentNullException.ThrowIfNull( device, nameof( device ) );
        ArgumentNullException.ThrowIfNull( resource );
        return new ShaderResourceView( device, resource );
    }
}

/// <summary>
/// Describes a texture input resource.
/// </summary>
public sealed class InputTextureDescriptor : InputResourceDescriptor
{
    public Texture2DDescription TextureDescription { get; }

    public InputTextureDescriptor( Texture2DDescription textureDescription )
    {
        TextureDescription = textureDescription;
    }

    /// <inheritdoc />
    public override Resource CreateResource( Device device )
    {
        ArgumentNullException.ThrowIfNull( device, nameof( device ) );
        // The description has to satisfy D3D; an invalid combination makes the constructor throw.
        return new Texture2D( device, TextureDescription );
    }
}

/// <summary>
/// Describes a buffer input resource.
/// </summary>
public sealed class InputBufferDescriptor : InputResourceDescriptor
{
    public BufferDescription BufferDescription { get; }

    public ShaderResourceViewDescription? CustomResourceViewDescription { get; }

    public InputBufferDescriptor( BufferDescription                    bufferDescription,
                                  ShaderResourceViewDescription? customResourceViewDescription = null )
    {
        BufferDescription = bufferDescription;
        CustomResourceViewDescription = customResourceViewDescription;
    }

    /// <inheritdoc />
    public override Resource CreateResource( Device device )
    {
        ArgumentNullException.ThrowIfNull( device, nameof( device ) );
        // The buffer's description needs the shader-resource bind flag for a view to be created on
        // it later.
        return new SharpDX.Direct3D11.Buffer( device, BufferDescription );
    }

    /// <inheritdoc />
    public override ShaderResourceView CreateDefaultResourceView( Device device, Resource resource )
    {
        ArgumentNullException.ThrowIfNull( device, nameof( device ) );
        ArgumentNullException.ThrowIfNull( resource );
        // A custom view description is needed for structured or raw buffers, where the default
        // view may not describe the elements.
        if ( CustomResourceViewDescription != null )
        {
            return new ShaderResourceView( device, resource, CustomResourceViewDescription.Value );
        }

        return base.CreateDefaultResourceView( device, resource );
    }
}

/// <summary>
/// Pairs a shader resource view description with the index of the resource it applies to.
/// </summary>
public readonly struct InputResourceViewConfig
{
    public ShaderResourceViewDescription ResourceViewDescription { get; }

    /// <summary>
    /// Index of the resource in the descriptor list that this view description applies to.
    /// </summary>
    public int ResourceIndex { get; }

    public InputResourceViewConfig( ShaderResourceViewDescription resourceViewDescription, int resourceIndex )
    {
        ResourceViewDescription = resourceViewDescription;
        ResourceIndex = resourceIndex;
    }
}
