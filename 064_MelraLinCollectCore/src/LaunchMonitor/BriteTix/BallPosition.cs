/*
 * A timed trajectory point whose four public fields XmlSerializer writes as attributes rather than
 * child elements.
 */
using System;
using System.Xml.Serialization;

namespace MelraLin.Collect.Core.LaunchMonitor.BriteTix
{
    [Serializable]
    public class BallPosition
    {
        [XmlAttribute] public float t;

        [XmlAttribute] public float x;

        [XmlAttribute] public float y;

        [XmlAttribute] public float z;
    }
} 
