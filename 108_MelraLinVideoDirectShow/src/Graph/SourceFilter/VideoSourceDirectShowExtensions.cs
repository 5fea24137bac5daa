/*
 * Copies crossbar state from a live DirectShow crossbar into a video source's DirectShow settings.
 * It reads the pin counts first, then records the current routing of output pin 0, then describes
 * every output pin and every input pin. Each port list is cleared before it is filled, so a repeat
 * call replaces the list instead of adding to it. Any failing HRESULT throws at once and can leave
 * a list partly filled.
 */
using DirectShowLib;
using MelraLin.MotionCatalyst.DomainModel.Video;
using VideoSourceDirectShow = MelraLin.Collect.Core.Video.VideoSourceDirectShow;


namespace MelraLin.Video.DirectShow.Graph.SourceFilter;




public static class VideoSourceDirectShowExtensions
{
    internal static void UpdateVideoSourceOptionsCrossbarDefaults(this VideoSourceDirectShow videoSourceDirectShow, IAMCrossbar crossbar)
    {
        ArgumentNullException.ThrowIfNull(crossbar);

        DsError.ThrowExceptionForHR(crossbar.get_PinCounts(out int outputPinCount, out int inputPinCount));

        videoSourceDirectShow.SettingsDirectShow.CrossbarOutputs.Clear();

        // With zero output pins the routing setting is left as it was, and the output list ends up
        // empty.
        for(int index=0; index < outputPinCount; ++index)
        {
            // Routing is read only for output pin 0. For example, if output 0 is routed to input
            // 2, CrossbarRouting becomes OutputPin 0, InputPin 2.
            if(index == 0)
            {
                // only has options for output pin 0.
                DsError.ThrowExceptionForHR(crossbar.get_IsRoutedTo(index, out int inputPin));

                videoSourceDirectShow.SettingsDirectShow.CrossbarRouting = new CrossbarRouting
                {
                    OutputPin = index,
                    InputPin = inputPin
                };
            }

            // Passing false asks for output-pin info, while the input loop passes true. The
            // connector type is turned into a string through the settings' lookup table.
            DsError.ThrowExceptionForHR(crossbar.get_CrossbarPinInfo(false, index, out int relatedPin, out PhysicalConnectorType physicalConnector));

            videoSourceDirectShow.SettingsDirectShow.CrossbarOutputs.Add(new CrossbarPort
            {
                Index = index,
                RelatedPin = relatedPin,
                PhysicalConnector = DSGraphSourceSettings.PhysicalConnectorToString[physicalConnector]
            });
        }

        videoSourceDirectShow.SettingsDirectShow.CrossbarInputs.Clear();

        for (int index = 0; index < inputPinCount; ++index)
        {
            DsError.ThrowExceptionForHR(crossbar.get_CrossbarPinInfo(true, index, out int relatedPin, out PhysicalConnectorType physicalConnector));

            videoSourceDirectShow.SettingsDirectShow.CrossbarInputs.Add(new CrossbarPort
            {
                Index           = index,
                RelatedPin      = relatedPin,
                PhysicalConnector = DSGraphSourceSettings.PhysicalConnectorToString[physicalConnector]
            });
        }
    }
}
