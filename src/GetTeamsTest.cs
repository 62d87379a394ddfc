/*
 * Logs each locally stored team as one JSON line, copying only its name and id into a TeamExport
 * before serializing.
 */
using Newtonsoft.Json;
using UnityEngine;

public class TeamExport
{
    public string name;
    public string id;
}

public class GetTeamsTest : MonoBehaviour
{

    void Start()
    {
        for(int i = 0; i < DataProvider.Instance.teamsDb.teams.Count; i++)
        {
            TeamExport teamExport = new TeamExport();
            teamExport.name = DataProvider.Instance.teamsDb.teams[i].name;
            teamExport.id = DataProvider.Instance.teamsDb.teams[i].id;
            Debug.Log(JsonConvert.SerializeObject(teamExport));
        }
    }
}
