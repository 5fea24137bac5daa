/*
 * One exported row of vertical force over time in newtons; CsvHelper writes each property under
 * its Name header.
 */
using System;
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.ExportRawData.DataTypes
{
    public sealed record VerticalForceByPressureTsvDataNewton
    {
        [Name("Time")]
        public TimeSpan Time { get; set; }

        [Name("Vertical Force (N)")]
        public double VerticalForce { get; set; }
    }
}
