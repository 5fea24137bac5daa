/*
 * Types for a BVH skeleton: the node kinds, the six channel kinds with fixed numeric values, and a
 * tree node record. Each node starts with an empty child list. Offset and channels stay unset
 * until they are assigned, and the deconstructor yields only the type and the name.
 */
using System;
using System.Collections.Generic;
using MelraLin.Utils.Types;

namespace TelnoRen.Utilities.Bvh.Types
{
    public enum BvhNodeTypeEnum
    {
        Root,
        Joint,
        EndSite
    }


    public enum BvhChannelEnum
    {
        Xposition = 0,
        Yposition = 1,
        Zposition = 2,
        Xrotation = 3,
        Yrotation = 4,
        Zrotation = 5
    }


    public sealed record BvhHierarchy
    {
        public BvhNodeTypeEnum Type { get; init; }
        public string Name { get; init; }
        public Vector3 Offset { get; set; }
        public BvhChannelEnum[] Channels { get; set; }
        public List<BvhHierarchy> Children { get; init; }

        public BvhHierarchy(BvhNodeTypeEnum Type, string Name)
        {
            this.Type = Type;
            this.Name = Name;
            Children = new List<BvhHierarchy>();
        }

        public void Deconstruct(out BvhNodeTypeEnum Type, out string Name)
        {
            Type = this.Type;
            Name = this.Name;
        }
    }
}
