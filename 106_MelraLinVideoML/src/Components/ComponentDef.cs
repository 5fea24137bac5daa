/*
 * Describes one native component: its folder, subfolder, files to preload and environment
 * variables.
 */
namespace MelraLin.Video.ML.Components;

public sealed record ComponentDef(
    string Name,
    string Folder,
    string SubFolder,
    string[]? FilesToLoad = null,
    Dictionary<string, string>? EnvironmentVariables = null
);
