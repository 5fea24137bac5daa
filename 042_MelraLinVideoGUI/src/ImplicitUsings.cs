global using global::MelraLin.Video.Common;
global using global::System;
