/*
 * Plain serializable record of a ball position at time t, written as XML attributes.
 */
using System;

namespace MelraLin.Collect.BriteTix;

[Serializable]
public class BallPosition
{
  [System.Xml.Serialization.XmlAttribute]
  public float t;

  [System.Xml.Serialization.XmlAttribute]
  public float x;

  [System.Xml.Serialization.XmlAttribute]
  public float y;

  [System.Xml.Serialization.XmlAttribute]
  public float z;
}
