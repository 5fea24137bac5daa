namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

/// <summary>
/// One force plate frame as the debug view shows it: forces, moments and time, already
/// formatted as text.
/// </summary>
public sealed class ForceDataFrameV2VM
{
    public ForceDataFrameV2VM()
    {
    }

    public ForceDataFrameV2VM(string fx, string fy, string fz, string mx, string my, string mz, string time)
    {
        Fx = fx;
        Fy = fy;
        Fz = fz;
        Mx = mx;
        My = my;
        Mz = mz;
        Time = time;
    }

    public string Fx { get; set; }
    public string Fy { get; set; }
    public string Fz { get; set; }
    public string Mx { get; set; }
    public string My { get; set; }
    public string Mz { get; set; }
    public string Time { get; set; }
}
