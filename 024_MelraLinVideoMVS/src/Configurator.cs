/*
 * Exposes a camera's GenICam nodes as typed proxies and runs user-set load, reset and save, plus
 * gamma defaults, through them. Every operation needs the current OpenScope from the observable.
 * GetSetting maps each emitted scope to a node, while the other public methods take the latest
 * scope through TryGetOpenScope and return quietly when there is none. Proxies are built by
 * CreateProxy from a name and an SDK interface type, and each wraps the matching GenApi
 * description entry in a SettingNode class bound to the camera. User-set work selects an entry on
 * UserSetSelector and only then executes UserSetLoad or UserSetSave, because the command acts on
 * the selected set.
 */
using System.Reactive.Linq;

using DynamicData.Kernel;

using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MelraLin.Video.GenICam.GenApi;
using MelraLin.Video.MVS.Settings;

using MotionCatalyst.Logging;

using MvCamCtrl.NET;

namespace MelraLin.Video.MVS;

/// <summary>
///     Provides access to the settings of a camera.
///     Assumes an opened camera besides the constructor.
/// </summary>
public sealed class Configurator : IVideoSourceConfiguratorGenICam {
    private readonly MyCamera _camera;
    private readonly ISCLogger _logger;
    /// <summary>
    /// Supplies the GenApi description and type-invalidation cache used for every proxy. A null
    /// value means no camera is open.
    /// </summary>
    private readonly INonBlockingObservable<OpenScope> _openScope;

    /// <summary>
    /// vsi is used only to prefix log messages. A null camera, vsi or openScope throws
    /// ArgumentNullException.
    /// </summary>
    public Configurator(MyCamera camera, VideoSourceIdentifier vsi, INonBlockingObservable<OpenScope> openScope) {
        ArgumentNullException.ThrowIfNull(vsi);
        _camera = camera ?? throw new ArgumentNullException(nameof(camera));
        _openScope = openScope ?? throw new ArgumentNullException(nameof(openScope));
        _logger = Log.Video.CreatePrefixedLogger(vsi.ToString());
    }

    /// <summary>
    /// For each emitted scope, the names are tried in order and the first one the SDK reports an
    /// interface type for is turned into a proxy, so later names act as fallbacks. The result is
    /// null when the scope is null or no name is known.
    /// </summary>
    public IObservable<T?> GetSetting<T>(params string[] settingNames) where T : class, IGenICamNode =>
            _openScope
                .Select(v => {
                    if (v == null) {
                        return null;
                    }

                    foreach (string settingName in settingNames) {
                        MyCamera.MV_XML_InterfaceType pInterfaceType = 0;
                        // Once a name's type query succeeds, the loop stops there: any failure for
                        // that name throws, and later names are not tried.
                        if (_camera.MV_XML_GetNodeInterfaceType_NET(settingName, ref pInterfaceType) == MyCamera.MV_OK) {
                            IGenICamNode? node = CreateProxy(settingName, pInterfaceType, v.GenApiDescription, v.GenApiTypeInvalidationCache);

                            if (node == null) {
                                throw new GenICamNodeNotSupportedException(settingName);
                            }

                            if (node is not T typedNode) {
                                // Data records the requested and actual node type names so the
                                // mismatch can be diagnosed.
                                throw new GenICamNodeWrongTypeException(settingName) { Data = { { "T", typeof(T).Name }, { "nodeType", node.GetType().Name } } };
                            }

                            return typedNode;
                        }
                    }

                    return null;
                });

    /// <summary>
    /// Does nothing when no open scope can be obtained.
    /// </summary>
    public void LoadUserSettings() {
        Optional<OpenScope> maybeOpenScope = TryGetOpenScope();

        if (!maybeOpenScope.HasValue) {
            return;
        }

        LoadUserSettings(maybeOpenScope.Value);
    }

    /// <summary>
    /// Any exception, including one caused by a missing node, is logged and not rethrown, so a
    /// failed load leaves the camera's current settings in place.
    /// </summary>
    public void LoadUserSettings(OpenScope openScope) {
        try {
            IGenICamNodeEnum userSetSelector = (IGenICamNodeEnum)CreateProxy("UserSetSelector", MyCamera.MV_XML_InterfaceType.IFT_IEnumeration, openScope.GenApiDescription, openScope.GenApiTypeInvalidationCache);
            IGenICamNodeCommand userSetLoad = (IGenICamNodeCommand)CreateProxy("UserSetLoad", MyCamera.MV_XML_InterfaceType.IFT_ICommand, openScope.GenApiDescription, openScope.GenApiTypeInvalidationCache);

            IGenICamNodeEnumEntry? userSet = GetUserSet(userSetSelector);

            if (userSet == null) {
                _logger.Warn($"Unable to get user set enum entry");
                return;
            }

            _logger.Info($"Loading user set: {userSet.DisplayName}");

            // The selector must be set before the load command runs, since UserSetLoad loads
            // whichever set is selected.
            userSetSelector.Value = userSet;
            userSetLoad.Execute();
        } catch (Exception e) {
            _logger.Error(e, $"{openScope.VideoSource}: Failed loading user camera settings");
        }
    }

    /// <summary>
    /// Restores defaults by loading the default set and then saving it over the user set, so the
    /// defaults persist. Both entries are resolved before anything is written, so a missing entry
    /// changes nothing on the camera.
    /// </summary>
    public void ResetSettings() {
        Optional<OpenScope> maybeOpenScope = TryGetOpenScope();

        if (!maybeOpenScope.HasValue) {
            return;
        }

        try {
            _logger.Info($"Resetting camera settings");

            IGenICamNodeEnum userSetSelector = (IGenICamNodeEnum)CreateProxy("UserSetSelector", MyCamera.MV_XML_InterfaceType.IFT_IEnumeration, maybeOpenScope.Value.GenApiDescription, maybeOpenScope.Value.GenApiTypeInvalidationCache);
            IGenICamNodeCommand userSetLoad = (IGenICamNodeCommand)CreateProxy("UserSetLoad", MyCamera.MV_XML_InterfaceType.IFT_ICommand, maybeOpenScope.Value.GenApiDescription, maybeOpenScope.Value.GenApiTypeInvalidationCache);
            IGenICamNodeCommand userSetSave = (IGenICamNodeCommand)CreateProxy("UserSetSave", MyCamera.MV_XML_InterfaceType.IFT_ICommand, maybeOpenScope.Value.GenApiDescription, maybeOpenScope.Value.GenApiTypeInvalidationCache);

            IGenICamNodeEnumEntry? defaultSet = GetDefaultSet(userSetSelector);
            IGenICamNodeEnumEntry? userSet = GetUserSet(userSetSelector);

            if (defaultSet == null) {
                _logger.Warn($"Unable to get default set enum entry");
                return;
            }

            if (userSet == null) {
                _logger.Warn($"Unable to get user set enum entry");
                return;
            }

            _logger.Info($"Loading user set: {defaultSet.DisplayName}");

            userSetSelector.Value = defaultSet;
            userSetLoad.Execute();

            // Re-selecting the user set retargets UserSetSave, which writes the just-loaded
            // default values into the user slot.
            userSetSelector.Value = userSet;
            userSetSave.Execute();
        } catch (Exception e) {
            _logger.Error(e, $"{maybeOpenScope.Value.VideoSource}: Failed to reset camera settings");
        }
    }

    public void ApplyGammaDefaults() {
        Optional<OpenScope> maybeOpenScope = TryGetOpenScope();

        if (!maybeOpenScope.HasValue) {
            return;
        }

        ApplyGammaDefaults(maybeOpenScope.Value);
    }

    /// <summary>
    /// Each node is changed only if it exists, has the expected type and is writable. Gamma is
    /// disabled first and the gamma value is then set to 1.0. Failures are logged only as warnings.
    /// </summary>
    public void ApplyGammaDefaults(OpenScope openScope) {
        try {
            IGenICamNodeBool? gammaEnable = TryCreateBoolProxy("GammaEnable", openScope);
            if (gammaEnable is not null && ((IGenICamNode)gammaEnable).IsWritable) {
                gammaEnable.Value = false;
                _logger.Info("Camera gamma disabled");
            }

            IGenICamNodeFloat? gamma = TryCreateFloatProxy("Gamma", openScope);
            if (gamma is not null && ((IGenICamNode)gamma).IsWritable) {
                gamma.Value = 1.0;
                _logger.Info("Camera gamma value set to 1.0");
            }
        } catch (Exception e) {
            // Camera may not support gamma - this is not a fatal error
            _logger.Warn(e, "Failed to apply gamma defaults - camera may not support gamma control");
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the type query fails or the node is not boolean, so
    /// cameras without GammaEnable are skipped.
    /// </summary>
    private IGenICamNodeBool? TryCreateBoolProxy(string name, OpenScope openScope) {
        MyCamera.MV_XML_InterfaceType pInterfaceType = 0;
        if (_camera.MV_XML_GetNodeInterfaceType_NET(name, ref pInterfaceType) != MyCamera.MV_OK ||
            pInterfaceType != MyCamera.MV_XML_InterfaceType.IFT_IBoolean) {
            return null;
        }
        return CreateProxy(name, pInterfaceType, openScope.GenApiDescription, openScope.GenApiTypeInvalidationCache) as IGenICamNodeBool;
    }

    /// <summary>
    /// Same rule as TryCreateBoolProxy, but the node must report the float interface type.
    /// </summary>
    private IGenICamNodeFloat? TryCreateFloatProxy(string name, OpenScope openScope) {
        MyCamera.MV_XML_InterfaceType pInterfaceType = 0;
        if (_camera.MV_XML_GetNodeInterfaceType_NET(name, ref pInterfaceType) != MyCamera.MV_OK ||
            pInterfaceType != MyCamera.MV_XML_InterfaceType.IFT_IFloat) {
            return null;
        }
        return CreateProxy(name, pInterfaceType, openScope.GenApiDescription, openScope.GenApiTypeInvalidationCache) as IGenICamNodeFloat;
    }

    /// <summary>
    /// Unlike the other methods, the selector proxy and user-set lookup sit outside the try, so
    /// exceptions from them reach the caller. Only the select-and-save steps are logged on failure.
    /// </summary>
    public void SaveToCamera() {
        Optional<OpenScope> maybeOpenScope = TryGetOpenScope();

        if (!maybeOpenScope.HasValue) {
            return;
        }

        IGenICamNodeEnum userSetSelector = (IGenICamNodeEnum)CreateProxy("UserSetSelector", MyCamera.MV_XML_InterfaceType.IFT_IEnumeration, maybeOpenScope.Value.GenApiDescription, maybeOpenScope.Value.GenApiTypeInvalidationCache);
        IGenICamNodeEnumEntry? userSet = GetUserSet(userSetSelector);
        if (userSet == null) {
            _logger.Warn($"Unable to get user set enum entry");
            return;
        }

        try {
            _logger.Info($"Saving {userSet.DisplayName} to camera");

            userSetSelector.Value = userSet;

            IGenICamNodeCommand userSetSave = (IGenICamNodeCommand)CreateProxy("UserSetSave", MyCamera.MV_XML_InterfaceType.IFT_ICommand, maybeOpenScope.Value.GenApiDescription, maybeOpenScope.Value.GenApiTypeInvalidationCache);
            userSetSave.Execute();
        } catch (Exception e) {
            _logger.Error(e, $"{maybeOpenScope.Value.VideoSource}: Failed to save user set to camera");
        }
    }

    /// <summary>
    /// An ObjectDisposedException from Latest is treated as a closed camera and logged as a
    /// warning. Any other exception is logged as an error. Both cases yield None.
    /// </summary>
    private Optional<OpenScope> TryGetOpenScope() {
        try {
            return _openScope.Latest();
        } catch (ObjectDisposedException) {
            _logger.Warn("Can't access settings as camera is not open");
            return Optional<OpenScope>.None;
        } catch (Exception e) {
            _logger.Error(e, "Can't access settings as camera due a failure");
            return Optional<OpenScope>.None;
        }
    }

    /// <summary>
    /// Maps the SDK interface type to the matching SettingNode wrapper, and only the float wrapper
    /// also receives the node name. The result is null only when the description throws
    /// GenICamNodeNotFoundException. IValue, IPort and unlisted types throw
    /// ArgumentOutOfRangeException, which is not caught here.
    /// </summary>
    private IGenICamNode? CreateProxy(string name, MyCamera.MV_XML_InterfaceType pInterfaceType, IGenApiDescription genApiDescription, IGenApiTypeInvalidationCache genApiTypeInvalidationCache) {
        try {
            switch (pInterfaceType) {
                case MyCamera.MV_XML_InterfaceType.IFT_IInteger: {
                    IIntegerType integer = genApiDescription.GetInteger(name);
                    return new SettingNodeInteger(_camera, integer, genApiDescription, genApiTypeInvalidationCache);
                }

                case MyCamera.MV_XML_InterfaceType.IFT_IBoolean: {
                    IBooleanType boolean = genApiDescription.GetBoolean(name);
                    return new SettingNodeBoolean(_camera, boolean, genApiDescription, genApiTypeInvalidationCache);
                }

                case MyCamera.MV_XML_InterfaceType.IFT_IFloat: {
                    IFloatType fnode = genApiDescription.GetFloat(name);
                    return new SettingNodeFloat(_camera, name, fnode, genApiDescription, genApiTypeInvalidationCache);
                }

                case MyCamera.MV_XML_InterfaceType.IFT_IEnumeration: {
                    IEnumerationType enumeration = genApiDescription.GetEnumeration(name);
                    return new SettingNodeEnumeration(_camera, enumeration, genApiDescription, genApiTypeInvalidationCache);
                }

                case MyCamera.MV_XML_InterfaceType.IFT_ICommand: {
                    ICommandType command = genApiDescription.GetCommand(name);
                    return new SettingNodeCommand(_camera, command, genApiDescription, genApiTypeInvalidationCache);
                }

                case MyCamera.MV_XML_InterfaceType.IFT_IValue:
                case MyCamera.MV_XML_InterfaceType.IFT_IPort:
                default: {
                    throw new ArgumentOutOfRangeException(nameof(pInterfaceType), pInterfaceType, null);
                }
            }
        } catch (GenICamNodeNotFoundException) {
            return null;
        }
    }

    /// <summary>
    /// Picks the first entry whose name contains "Default", using a case-sensitive ordinal match,
    /// or null if none matches.
    /// </summary>
    private IGenICamNodeEnumEntry? GetDefaultSet(IGenICamNodeEnum userSetSelector) =>
            userSetSelector
                .Entries
                .FirstOrDefault(v => v.Name.Contains("Default"));

    /// <summary>
    /// Prefers the first entry whose name contains "User" and a '0', and otherwise the first with
    /// "User" and a '1'. For example, with entries Default, UserSet1 and UserSet2, no name has both
    /// "User" and '0', so the second pass returns UserSet1. A name such as UserSet10 contains '0'
    /// and would win the first pass. The result is null when Entries is null or neither pass
    /// matches.
    /// </summary>
    private IGenICamNodeEnumEntry? GetUserSet(IGenICamNodeEnum userSetSelector) =>
            userSetSelector
                .Entries?
                .FirstOrDefault(v => v.Name.Contains("User") && v.Name.Contains('0')) ??
            userSetSelector
                .Entries?
                .FirstOrDefault(v => v.Name.Contains("User") && v.Name.Contains('1'));
}
