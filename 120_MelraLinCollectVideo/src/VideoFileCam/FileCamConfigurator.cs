using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Collect.Video.VideoFileCam;

/// <inheritdoc cref="IVideoSourceConfigurator"/>
public sealed class FileCamConfigurator : IVideoSourceConfigurator;
