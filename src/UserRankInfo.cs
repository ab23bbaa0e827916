/*
 * Serializable data holder with public rank, username, score, region and character-config fields,
 * without behavior.
 */
using System;
using UnityEngine;

[Serializable]
public class UserRankInfo
{
    public int rank;
    public string username;
    public int score;
    public string regionName;
    public string characterConfig;
}
