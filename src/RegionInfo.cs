/*
 * A serializable record holding an integer id and a name.
 */
using System;

[Serializable]
public class RegionInfo
{
    public int id;
    public string name;
}
