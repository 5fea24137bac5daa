/*
 * One flag row: writable name, licensing FeatureTypeEnum type and string value.
 */
using TelnoRen.Licensing.Core.Api.Enum;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IFeatureFlagItemDebugVM
{
    string Name { get; set; }
    FeatureTypeEnum Type { get; set; }
    string Value { get; set; }
}
