/*
 * Hands a fixed table of build property names and values to the Sentry SDK as soon as the module
 * loads. A module initializer makes one call to BuildProperties.Initialize, passing a dictionary
 * whose keys ignore case. Nothing in the program has to call it, and it runs before other code in
 * this module does.
 */
#pragma warning disable
namespace Sentry.Generated;

using global::System;
using global::System.Collections.Generic;

/// <summary>
/// Because the class is declared file-scoped and static, no other file can see or create it.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Sentry.Compiler.Extensions", "6.5.0.0")]
static file class BuildPropertyInitializer
{
    /// <summary>
    /// The runtime runs this method once, before other code in the module is first used.
    /// </summary>
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Initialize()
    {
        // The keys use OrdinalIgnoreCase, so a lookup for RootNamespace finds the rootnamespace
        // entry. Every value is stored as a string, so true and false arrive as text and the SDK
        // must parse them.
        global::Sentry.CompilerServices.BuildProperties.Initialize(new Dictionary<string, string>(global::System.StringComparer.OrdinalIgnoreCase)
        {
            ["cswinrtmergereferencedactivationfactories"] = "",
            ["cswinrtrcwfactoryfallbackgeneratorforceoptout"] = "",
            ["rootnamespace"] = "MotionCatalyst",
            ["publishselfcontained"] = "true",
            ["sentrydisablesourcegenerator"] = "",
            ["projecttypeguids"] = "{60DC8134-EBA5-43B8-BCC9-BB4BC16C2548}",
            ["entrypointfilepath"] = "",
            ["usedotnetnativetoolchain"] = "",
            ["enforceextendedanalyzerrules"] = "",
            ["cswinrtaotwarninglevel"] = "",
            ["cswinrtaotexportsenabled"] = "",
            ["targetframeworkidentifier"] = ".NETCoreApp",
            ["configuration"] = "Release",
            ["cswinrtaotoptimizerenabled"] = "true",
            ["targetframework"] = "net10.0-windows10.0.19041.0",
            ["targetplatformminversion"] = "10.0.19041.0",
            ["targetframeworkversion"] = "v10.0",
            ["enablecodestyleseverity"] = "",
            ["invariantglobalization"] = "",
            ["platformneutralassembly"] = "",
            ["effectiveanalysislevelstyle"] = "10.0",
            ["mvvmtoolkitenableinotifypropertychangingsupport"] = "true",
            ["projectdir"] = "C:\\actions-runner\\_work\\monorepo\\monorepo\\src\\motioncatalyst\\Applications\\MotionCatalyst\\",
            ["_ispublishing"] = "true",
            ["enablecomhosting"] = "",
            ["enablegeneratedcominterfacecomimportinterop"] = "",
            ["publishtrimmed"] = "",
            ["cswinrtccwlookuptablegeneratorenabled"] = "true",
            ["_supportedplatformlist"] = "Linux,macOS,Windows",
            ["cswinrtusewindowsuixamlprojections"] = "false",
            ["cswinrtrcwfactoryfallbackgeneratorforceoptin"] = "",
            ["usingmicrosoftnetsdkweb"] = "",
            ["publishaot"] = "",
        });
    }
}
