// Stand-in for HardwareInformation: the CPU description (CPUID leaf 1 feature flags, cores, caches).
using System;
using System.Collections.Generic;

namespace HardwareInformation.Information
{
    public class CPU
    {
        public string Name { get; set; }
        public string Vendor { get; set; }
        public uint LogicalCores { get; set; }
        public List<Core> Cores { get; set; } = new List<Core>();
        public List<Cache> Caches { get; set; } = new List<Cache>();
        public FeatureFlagEDX FeatureFlagsOne { get; set; }
        public FeatureFlagECX FeatureFlagsTwo { get; set; }

        public class Core
        {
            public uint Number { get; set; }
        }

        public class Cache
        {
            public uint Level { get; set; }
            public uint Capacity { get; set; }
        }

        /// <summary>CPUID leaf 1, EDX bits.</summary>
        [Flags]
        public enum FeatureFlagEDX : uint
        {
            /// <summary>
            /// Only these CPUID leaf 1 EDX bits have names in this stub, unlike the library, which
            /// names each bit. Other bits copied from the register stay set in the value but have
            /// no name.
            /// </summary>
            NONE = 0,
            FPU = 1u << 0,
            TSC = 1u << 4,
            MMX = 1u << 23,
            SSE = 1u << 25,
            SSE2 = 1u << 26,
            HTT = 1u << 28,
        }

        /// <summary>CPUID leaf 1, ECX bits.</summary>
        [Flags]
        public enum FeatureFlagECX : uint
        {
            NONE = 0,
            SSE3 = 1u << 0,
            SSSE3 = 1u << 9,
            FMA = 1u << 12,
            SSE4_1 = 1u << 19,
            SSE4_2 = 1u << 20,
            POPCNT = 1u << 23,
            AES = 1u << 25,
            XSAVE = 1u << 26,
            OSXSAVE = 1u << 27,
            AVX = 1u << 28,
            F16C = 1u << 29,
            RDRAND = 1u << 30,
        }
    }
}
