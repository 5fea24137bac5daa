// Stand-in for HardwareInformation: gathers the machine facts the program reports (CPU by CPUID, operating system).
using System;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using HardwareInformation.Information;

namespace HardwareInformation
{
    /// <summary>What is known about this machine.</summary>
    public class MachineInformation
    {
        public CPU Cpu { get; set; } = new CPU();
        public string OperatingSystem { get; set; }
        public Architecture Architecture { get; set; }
        public ulong TotalMemoryBytes { get; set; }
    }

    public static class MachineInformationGatherer
    {
        /// <summary>Reads the CPU by CPUID (where the processor has it) and the operating system; gathered anew on each call.</summary>
        public static MachineInformation GatherInformation()
        {
            var info = new MachineInformation
            {
                OperatingSystem = RuntimeInformation.OSDescription,
                Architecture = RuntimeInformation.OSArchitecture,
                TotalMemoryBytes = (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
            };
            // In this stub nothing is ever added to Caches, so it stays empty, unlike the library,
            // which reports the cache levels and capacities it finds.
            var cpu = info.Cpu;
            cpu.LogicalCores = (uint)Environment.ProcessorCount;
            for (var i = 0; i < Environment.ProcessorCount; i++)
                cpu.Cores.Add(new CPU.Core { Number = (uint)i });
            if (X86Base.IsSupported)
            {
                var (maxLeaf, ebx, ecx, edx) = X86Base.CpuId(0, 0);
                cpu.Vendor = Ascii(ebx) + Ascii(edx) + Ascii(ecx);
                if (maxLeaf >= 1)
                {
                    var (_, _, ecx1, edx1) = X86Base.CpuId(1, 0);
                    cpu.FeatureFlagsOne = (CPU.FeatureFlagEDX)(uint)edx1;
                    cpu.FeatureFlagsTwo = (CPU.FeatureFlagECX)(uint)ecx1;
                }
                var (maxExt, _, _, _) = X86Base.CpuId(unchecked((int)0x80000000), 0);
                if ((uint)maxExt >= 0x80000004)
                {
                    var name = "";
                    for (var leaf = 0x80000002u; leaf <= 0x80000004u; leaf++)
                    {
                        var (a, b, c, d) = X86Base.CpuId(unchecked((int)leaf), 0);
                        name += Ascii(a) + Ascii(b) + Ascii(c) + Ascii(d);
                    }
                    cpu.Name = name.Trim('\0', ' ');
                }
            }
            return info;
        }

        private static string Ascii(int register)
        {
            var bytes = BitConverter.GetBytes(register);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }
    }
}
