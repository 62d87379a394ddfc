/*
 * Team selection list. Teams.Start creates one TeamPrefab for each locally stored team, and
 * UpdateFilter shows only the entries whose name contains the search text. Clicking an entry sends
 * the team change to the server and switches to the cheer screen at once, without waiting for the
 * reply.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;
using System;


[Serializable]
public class TeamRemote
{
    public string id;
    public string name;
    public int numCheers;
    public float totalLoudness;
}

[Serializable]
public class TeamLocal
{
    public string id;
    public string name;
}

public class TeamPrefab : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public LoginScreens screens;
    private TeamLocal currentTeam;

    public TeamLocal team
    {
        get
        {
            return currentTeam;
        }
    }

    /// <summary>
    /// The label shows the name followed by the id in parentheses, so "Red" and "7" give "Red(7)".
    /// The GameObject is renamed to the team name, and the parent LoginScreens is looked up here
    /// for TeamClicked to use.
    /// </summary>
    public void SetTeam(TeamLocal team)
    {
        currentTeam = team;
        nameText.text = team.name;
        nameText.text += "(" + team.id + ")";
        name = team.name;
        screens = this.gameObject.GetComponentInParent<LoginScreens>();
    }

    public void TeamClicked()
    {
        UpdateTeamRequest teamRequest = new UpdateTeamRequest();
        teamRequest.teamId = team.id;
        RequestManager.Instance.UpdateUserTeam(teamRequest);
        screens.toCheer();
    }
}

public class Teams: MonoBehaviour
{
    public GameObject teamPrefab;

    private List<TeamPrefab> prefabInstances = new List<TeamPrefab>();

    public void TeamsRetrieveSuccess(List<TeamRemote> resultTeams)
    {
    }

    public void UpdateFilter(string value)
    {
        Debug.Log(value);
        for(int i = 0; i < prefabInstances.Count; i++)
        {
            prefabInstances[i].gameObject.SetActive(false);
        }

        // Case-insensitive substring match through ToLower. An empty value matches every team, so
        // clearing the filter shows the whole list again.
        var results = prefabInstances.Where(x => x.team.name.ToLower().Contains(value.ToLower())).ToList();

        for(int i = 0; i < results.Count; i++)
        {
            results[i].gameObject.SetActive(true);
        }
    }

    public void Start()
    {
        RequestManager.Instance.teamsRetrieved += TeamsRetrieveSuccess;
        for (int i = 0; i < DataProvider.Instance.teamsDb.teams.Count; i++)
        {
            GameObject newTeam = Instantiate(teamPrefab, this.transform);
            TeamPrefab prefabInstance = newTeam.GetComponent<TeamPrefab>();
            prefabInstance.SetTeam(DataProvider.Instance.teamsDb.teams[i]);
            prefabInstances.Add(prefabInstance);
        }
    }

    /// <summary>
    /// Pressing Escape returns to the menu screen.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            LoginScreens.Instance.toMenu();
        }
    }
}
