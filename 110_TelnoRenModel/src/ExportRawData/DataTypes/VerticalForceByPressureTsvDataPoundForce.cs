/*
 * One exported row of vertical force over time in pound-force; CsvHelper writes each property
 * under its Name header.
 */
using System;
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.ExportRawData.DataTypes
{
    public sealed record VerticalForceByPressureTsvDataPoundForce
    {
        [Name("Time")]
        public TimeSpan Time { get; set; }

        [Name("Vertical Force (lbf)")]
        public double VerticalForce { get; set; }
    }
}
