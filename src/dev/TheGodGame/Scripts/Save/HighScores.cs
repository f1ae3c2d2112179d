/*
 * Keeps a serializable leaderboard keyed by GodID. Adding an entry for a god already listed adds
 * its score to that row instead of making a second one. Sort orders rows by score, highest first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Leaderboard
{
    public List<LeaderboardEntry> Entries = new List<LeaderboardEntry>();

    /// <summary>
    /// Linear search by GodID. For example, an entry with Score 100 plus a new one for the same god
    /// with 50 leaves a single row at 150. The passed object itself is stored only when the god is
    /// new.
    /// </summary>
    public void Add(LeaderboardEntry entry)
    {
        for (int i = 0; i < Entries.Count; i++)
        {
            if (Entries[i].GodID == entry.GodID)
            {
                _updateEntry(Entries[i], entry);
                return;
            }
        }

        _addEntry(entry);
    }

    private void _addEntry(LeaderboardEntry newEntry)
    {
        Debug.Log("#Leaderboard#Adding entry for God: " + newEntry.GodID + ", called: " + newEntry.Name + ", with xp of: " + newEntry.Score);
        Entries.Add(newEntry);
    }

    private void _updateEntry(LeaderboardEntry oldEntry, LeaderboardEntry newEntry)
    {
        Debug.Log("#Leaderboard#Updating entry for God: " + newEntry.GodID + ", called: " + newEntry.Name + ", has xp of: " + oldEntry.Score + " adding xp of: " + newEntry.Score);
        oldEntry.Update(newEntry);
    }

    public void Sort()
    {
        // Comparing y to x reverses the natural order, giving descending scores.
        Entries.Sort((LeaderboardEntry x, LeaderboardEntry y) => y.Score.CompareTo(x.Score));
    }
}

[Serializable]
public class LeaderboardEntry
{
    public string GodID;
    public string Name;
    public int Score;

    public LeaderboardEntry(string godID, string name, int score)
    {
        GodID = godID;
        Name = name;
        Score = score;
    }

    /// <summary>
    /// Copies the three fields into a separate entry, so later Update calls on one do not change
    /// the other.
    /// </summary>
    public LeaderboardEntry(LeaderboardEntry entry)
    {
        GodID = entry.GodID;
        Name = entry.Name;
        Score = entry.Score;
    }

    /// <summary>
    /// Overwrites the name but accumulates the score rather than replacing it.
    /// </summary>
    public void Update(LeaderboardEntry entry)
    {
        GodID = entry.GodID;
        Name = entry.Name;
        AddScore(entry.Score);
    }

    public void AddScore(int score)
    {
        Score += score;
    }
}
