/*
 * Drives rendering of effects on a Direct3D 11 device context. Render(IEffect) picks a path from
 * the effect's runtime type: simple effects render their passes, combined effects recurse into
 * their sub-effects, and single shader passes go to RenderPass. For a DX shader pass, RenderPass
 * binds state with Apply, clears the targets, issues a draw and/or a compute dispatch, then undoes
 * those bindings with Unapply, so one pass's bindings do not carry into the next. All work goes to
 * the one context passed in, and the methods keep no state of their own.
 */
using MelraLin.Utils.Extensions;
using SharpDX;
using SharpDX.Direct3D11;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

/// <summary>
///     Helpers that render effects and effect passes on a Direct3D 11 device context.
/// </summary>
public static class EffectExtensions
{
    /// <summary>
    ///     Sets the input of <paramref name="effectOutput" />, renders all of its passes and returns the output of the last pass.
    /// </summary>
    public static IEffectTexture Render( this IOutput     effectOutput,
                                         DeviceContext    deviceContext,
                                         IEffectTexture input )
    {
        // The input is set before the loop, so it is in place before the first pass is bound.
        effectOutput.SetInput( input );
        // Passes run in array order on the same context. Each pass binds and then unbinds its own
        // state.
        foreach ( IEffectPassDxShaderWithInputResources pass in effectOutput.Passes )
        {
            RenderPass( pass, deviceContext );
        }

        // This needs at least one pass. With an empty array the index is -1 and the lookup throws.
        // With three passes, the texture returned is Passes[2].Output.
        return effectOutput.Passes[effectOutput.Passes.Length - 1].Output;
    }

    public static void Render( this IEffect effect, DeviceContext deviceContext )
    {
        // Case order decides the path for a type that implements several of these interfaces,
        // because the first matching case wins. An IUpload renders nothing here even if it is also
        // a shader pass. The final IEffectPassDxShaderWithInputResources case only receives types
        // that matched none of the cases above it.
        switch ( effect )
        {
            case IUpload:
                break;
            case IEffectSimple effectSimple:
                effectSimple.Render( deviceContext );
                break;
            case IEffectCombined effectCombined:
                effectCombined.Render( deviceContext );
                break;
            case IEffectComputeShaderPass computeShaderEffect:
                computeShaderEffect.RenderPass( deviceContext );
                break;
            // Unlike the IOutput overload of Render, this path sets no input and returns nothing;
            // it only renders the sub-passes in order.
            case IOutput outputMixin:
                foreach ( IEffectPassDxShaderWithInputResources subPass in outputMixin.Passes )
                {
                    RenderPass( subPass, deviceContext );
                }

                break;
            case IEffectInputAndConvert inputAndConvert:
                inputAndConvert.RenderPass( deviceContext );
                break;
            case IConvert:
                // A convert effect that is also a shader pass with input resources takes the
                // generic RenderPass path. Otherwise only the two unpack types below are handled.
                if ( effect is IEffectPassDxShaderWithInputResources complex )
                {
                    RenderPass( complex, deviceContext );
                    break;
                }

                // Any other IConvert type matches no case here, so it renders nothing and does not
                // throw.
                switch ( effect )
                {
                    case MelraLin.Video.Filtering.DirectX.Convert.ConvertBayerUnpack unpack:
                        unpack.Process( deviceContext );
                        break;
                    case MelraLin.Video.Filtering.DirectX.Convert.ConvertMonoUnpack mono:
                        mono.Process( deviceContext );
                        break;
                }

                break;
            case IEffectPassDxShaderWithInputResources rich:
                rich.RenderPass( deviceContext );
                break;
            default:
                // Types that match no case throw instead of being skipped silently.
                throw new ArgumentException( "Effect is not supported", nameof( effect ) ).AddData( effect, nameof( effect ) );
        }
    }

    /// <summary>
    /// Each pass goes through RenderPass(IEffectPass), which throws for pass kinds it does not
    /// handle.
    /// </summary>
    public static void Render( this IEffectSimple effectSimple, DeviceContext deviceContext )
    {
        foreach ( IEffectPass pass in effectSimple.Passes )
        {
            pass.RenderPass( deviceContext );
        }
    }

    /// <summary>
    /// Sub-effects render in order through Render(IEffect), so combined effects nested inside each
    /// other recurse to any depth.
    /// </summary>
    public static void Render( this IEffectCombined combinedEffect, DeviceContext deviceContext )
    {
        foreach ( IEffect subEffect in combinedEffect.SubEffects )
        {
            subEffect.Render( deviceContext );
        }
    }

    /// <summary>
    /// DX shader passes take the bind, draw and unbind path, and custom passes render themselves.
    /// Any other pass type throws.
    /// </summary>
    public static void RenderPass( this IEffectPass effect, DeviceContext deviceContext )
    {
        switch ( effect )
        {
            case IEffectPassDxShader passShadered:
                passShadered.RenderPass( deviceContext );
                break;
            case IEffectPassCustom passCustom:
                passCustom.Render( deviceContext );
                break;
            default:
                throw new ArgumentException( "Unsupported effect pass type", nameof( effect ) );
        }
    }

    /// <summary>
    /// The order of steps is fixed. Apply binds everything first, clearing follows so the draw
    /// writes over the background colour, and Unapply runs last whether or not a draw or dispatch
    /// happened.
    /// </summary>
    public static void RenderPass( this IEffectPassDxShader effect, DeviceContext deviceContext )
    {
        Apply( effect, deviceContext );
        // RenderTargets may be null, and then nothing is cleared. A null RenderBackground also
        // skips clearing, which leaves earlier contents in the targets.
        if ( effect.RenderTargets != null )
        {
            foreach ( RenderTargetView renderTarget in effect.RenderTargets )
            {
                if ( effect.RenderBackground.HasValue )
                {
                    deviceContext.ClearRenderTargetView( renderTarget, effect.RenderBackground.Value );
                }
            }
        }

        // A draw needs both a pixel shader and a vertex system. It draws VertexSystem.VertexCount
        // vertices starting at vertex 0.
        if ( effect is { PixelShader: not null, VertexSystem: not null } )
        {
            deviceContext.Draw( effect.VertexSystem.VertexCount, 0 );
        }

        // A compute shader on its own is not enough, because the thread-group counts come from
        // IEffectComputeShaderPass. A pass that has a ComputeShader but lacks that interface binds
        // the shader and dispatches nothing. A pass that has both a pixel and a compute shader
        // draws and then dispatches.
        if ( effect.ComputeShader != null )
        {
            if ( effect is IEffectComputeShaderPass computeShader )
            {
                deviceContext.Dispatch( computeShader.DispatchX, computeShader.DispatchY, computeShader.DispatchZ );
            }
        }

        Unapply( effect, deviceContext );
    }

    /// <summary>
    /// For each array the pass declares, this clears slots 0 to Length-1, matching the slots Apply
    /// filled. It then drops the shaders, the input layout and the output targets. In D3D11 a
    /// resource cannot be bound for reading and writing at the same time, so a view left bound here
    /// could clash when the next pass binds it the other way.
    /// </summary>
    private static void Unapply( this IEffectPassDxShader effect, DeviceContext deviceContext )
    {
        if ( effect.VertexShaderConstantBuffers != null )
        {
            for ( int i = 0; i < effect.VertexShaderConstantBuffers.Length; i++ )
            {
                deviceContext.VertexShader.SetConstantBuffer( i, null );
            }
        }

        if ( effect.PixelShaderConstantBuffers != null )
        {
            for ( int i = 0; i < effect.PixelShaderConstantBuffers.Length; i++ )
            {
                deviceContext.PixelShader.SetConstantBuffer( i, null );
            }
        }

        if ( effect.ComputeShaderConstantBuffers != null )
        {
            for ( int i = 0; i < effect.ComputeShaderConstantBuffers.Length; i++ )
            {
                deviceContext.ComputeShader.SetConstantBuffer( i, null );
            }
        }

        if ( effect is IEffectPassDxShaderWithInputResources shader )
        {
            if ( shader.VertexShaderResources != null )
            {
                for ( int i = 0; i < shader.VertexShaderResources.Length; i++ )
                {
                    deviceContext.VertexShader.SetShaderResource( i, null );
                }
            }

            if ( shader.PixelShaderResources != null )
            {
                for ( int i = 0; i < shader.PixelShaderResources.Length; i++ )
                {
                    deviceContext.PixelShader.SetShaderResource( i, null );
                }
            }

            if ( shader.ComputeShaderResources != null )
            {
                for ( int i = 0; i < shader.ComputeShaderResources.Length; i++ )
                {
                    deviceContext.ComputeShader.SetShaderResource( i, null );
                }
            }

            if ( shader.ComputeShaderUnorderedAccessViews != null )
            {
                for ( int i = 0; i < shader.ComputeShaderUnorderedAccessViews.Length; i++ )
                {
                    deviceContext.ComputeShader.SetUnorderedAccessView( i, null );
                }
            }

            // Sampler slot 0 is cleared only for passes that have input resources and a pixel
            // shader, although Apply sets it for any pass with a pixel shader.
            if ( shader.PixelShader != null )
            {
                deviceContext.PixelShader.SetSampler( 0, null );
            }
        }

        deviceContext.InputAssembler.InputLayout = null;
        deviceContext.PixelShader.Set( null );
        deviceContext.VertexShader.Set( null );
        deviceContext.ComputeShader.Set( null );
        deviceContext.OutputMerger.ResetTargets();
    }

    /// <summary>
    /// Slot numbers are array indices, so PixelShaderResources[i] goes to pixel-shader slot i. Null
    /// arrays and null shaders are skipped, which leaves those stages as the previous Unapply left
    /// them.
    /// </summary>
    private static void Apply( this IEffectPassDxShader effect, DeviceContext deviceContext )
    {
        deviceContext.OutputMerger.SetTargets( effect.RenderTargets );

        if ( effect.VertexShader != null )
        {
            deviceContext.VertexShader.Set( effect.VertexShader );
        }

        if ( effect.VertexSystem != null )
        {
            deviceContext.InputAssembler.InputLayout = effect.VertexSystem.VertexLayout;
            deviceContext.InputAssembler.PrimitiveTopology = effect.VertexSystem.PrimitiveTopology;
            // The viewport always covers the whole output from (0,0), so a 1280x720 output gets a
            // 1280x720 viewport. Output must therefore be set whenever a vertex system is present.
            deviceContext.Rasterizer.SetViewport( new ViewportF( 0, 0, effect.Output.Size.Width, effect.Output.Size.Height ) );
            for ( int i = 0; i < effect.VertexSystem.VertexBufferBindings.Length; i++ )
            {
                // Each binding goes to its own input slot i, one call per binding.
                deviceContext.InputAssembler.SetVertexBuffers( i, effect.VertexSystem.VertexBufferBindings[i] );
            }
        }

        if ( effect.PixelShader != null )
        {
            deviceContext.PixelShader.Set( effect.PixelShader );
            // Only sampler slot 0 is set, so a pass always exposes exactly one sampler,
            // SamplerState, to its pixel shader.
            deviceContext.PixelShader.SetSampler( 0, effect.SamplerState );
        }

        if ( effect.ComputeShader != null )
        {
            deviceContext.ComputeShader.Set( effect.ComputeShader );
        }

        if ( effect is IEffectPassDxShaderWithInputResources shader )
        {
            if ( shader.PixelShaderResources != null )
            {
                for ( int i = 0; i < shader.PixelShaderResources.Length; i++ )
                {
                    deviceContext.PixelShader.SetShaderResource( i, shader.PixelShaderResources[i] );
                }
            }

            if ( shader.VertexShaderResources != null )
            {
                for ( int i = 0; i < shader.VertexShaderResources.Length; i++ )
                {
                    deviceContext.VertexShader.SetShaderResource( i, shader.VertexShaderResources[i] );
                }
            }

            if ( shader.ComputeShaderResources != null )
            {
                for ( int i = 0; i < shader.ComputeShaderResources.Length; i++ )
                {
                    deviceContext.ComputeShader.SetShaderResource( i, shader.ComputeShaderResources[i] );
                }
            }

            if ( shader.ComputeShaderUnorderedAccessViews != null )
            {
                for ( int i = 0; i < shader.ComputeShaderUnorderedAccessViews.Length; i++ )
                {
                    deviceContext.ComputeShader.SetUnorderedAccessView( i, shader.ComputeShaderUnorderedAccessViews[i] );
                }
            }
        }

        if ( effect.PixelShaderConstantBuffers != null )
        {
            for ( int i = 0; i < effect.PixelShaderConstantBuffers.Length; i++ )
            {
                IShaderBuffer pixelShaderConstantBuffer = effect.PixelShaderConstantBuffers[i];
                // On every render, UpdateResource is called with this context before the buffer is
                // bound to slot i. The same pattern repeats for the vertex and compute stages
                // below.
                pixelShaderConstantBuffer.UpdateResource( deviceContext );
                deviceContext.PixelShader.SetConstantBuffer( i, pixelShaderConstantBuffer.Buffer );
            }
        }

        if ( effect.VertexShaderConstantBuffers != null )
        {
            for ( int i = 0; i < effect.VertexShaderConstantBuffers.Length; i++ )
            {
                IShaderBuffer vertexShaderConstantBuffer = effect.VertexShaderConstantBuffers[i];
                vertexShaderConstantBuffer.UpdateResource( deviceContext );
                deviceContext.VertexShader.SetConstantBuffer( i, vertexShaderConstantBuffer.Buffer );
            }
        }

        if ( effect.ComputeShaderConstantBuffers != null )
        {
            for ( int i = 0; i < effect.ComputeShaderConstantBuffers.Length; i++ )
            {
                IShaderBuffer computeShaderConstantBuffer = effect.ComputeShaderConstantBuffers[i];
                computeShaderConstantBuffer.UpdateResource( deviceContext );
                deviceContext.ComputeShader.SetConstantBuffer( i, computeShaderConstantBuffer.Buffer );
            }
        }
    }
}
