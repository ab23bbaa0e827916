/*
 * Serializable record of shown announcement ids; the constructor starts the list empty rather than
 * null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AnnounceShown
{
    #region Constructors

    public AnnounceShown()
    {
        Ids = new List<int>();
    }

    #endregion Constructors

    #region Properties

    public List<int> Ids { get; set; }

    #endregion
}
