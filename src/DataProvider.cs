using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class TeamsDb
{
    public List<TeamLocal> teams;
}

/// <summary>
/// Lazily created singleton, like RequestManager. Holds the local teams of the TextAsset "teams".
/// </summary>
public class DataProvider
{
    static DataProvider _instance;
    public TeamsDb teamsDb;
    public static DataProvider Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DataProvider();
                _instance.teamsDb = JsonConvert.DeserializeObject<TeamsDb>(Resources.Load<TextAsset>("teams").text);
            }
            return _instance;
        }
    }
}
