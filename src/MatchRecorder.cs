/*
 * Keeps one match record in a static field and lets the game fill it with the seed, mission,
 * warband snapshots and action events. Each record is written as indented JSON under a match
 * folder in persistent storage, named by its creation ticks. Records can be loaded by timestamp or
 * path, listed all at once, or deleted. CreateNewRecord must run first, because every setter does
 * nothing while no record exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class MatchRecorder
{
    private static MatchRecord currentRecord;

    /// <summary>
    /// Any record still open is saved before it is replaced, so starting a new match does not drop
    /// the previous one. The creation ticks also become the file name: ticks 638000000000000000
    /// give 638000000000000000.json.
    /// </summary>
    public static MatchRecord CreateNewRecord() {
        if (currentRecord != null) {
            SaveRecord();
        }
        currentRecord = new MatchRecord();
        currentRecord.timestamp = DateTime.Now.Ticks;
        return currentRecord;
    }

    public static void SaveRecord() {
        if (!Directory.Exists(Application.persistentDataPath + "/match")) {
            Directory.CreateDirectory(Application.persistentDataPath + "/match");
        }
        string filePath = Application.persistentDataPath + "/match/"+ currentRecord.timestamp + ".json";

        // StreamWriter opened on a path truncates an existing file, so saving again under the same
        // ticks overwrites the earlier JSON.
        using (StreamWriter file = new StreamWriter(filePath)) {
            string json = JsonUtility.ToJson(currentRecord, true);
            file.Write(json);
        }
    }

    public static void DeleteRecord(long timestamp) {
        string filePath = Application.persistentDataPath + "/match/" + timestamp + ".json";
        DeleteRecord(filePath);
    }

    public static void DeleteRecord(string path) {
        if (File.Exists(path)) {
            File.Delete(path);
        }
    }

    public static MatchRecord LoadRecord(long timestamp) {
        string filePath = Application.persistentDataPath + "/match/" + timestamp + ".json";
        return LoadRecord(filePath);
    }

    /// <summary>
    /// A missing file yields a fresh default record rather than null.
    /// </summary>
    public static MatchRecord LoadRecord(string path) {
        MatchRecord record = new MatchRecord();
        if (File.Exists(path)) {
            using (StreamReader file = new StreamReader(path)) {
                string json = file.ReadToEnd();
                record = JsonUtility.FromJson<MatchRecord>(json);
            }
        }
        return record;
    }

    /// <summary>
    /// Every file in the folder is parsed as a record, in the order the file system lists them. A
    /// missing folder gives an empty list.
    /// </summary>
    public static List<MatchRecord> GetRecords() {
        List<MatchRecord> list = new List<MatchRecord>();
        if (Directory.Exists(Application.persistentDataPath + "/match")) {
            string[] files = Directory.GetFiles(Application.persistentDataPath + "/match");
            foreach (string path in files) {
                MatchRecord record = LoadRecord(path);
                if (record != null) {
                    list.Add(record);
                }
            }
        }
        return list;
    }

    public static void SetSeed(int value) {
        if (currentRecord != null) {
            currentRecord.seed = value;
        }
    }

    public static void SetMissionData(string mapName, MissionData mission) {
        if (currentRecord != null) {
            currentRecord.map = mapName;
            currentRecord.mission = mission;
        }
    }

    public static void AddPlayerData(WarbandData warband) {
        if (currentRecord != null) {
            // A copy, so the record keeps the warband as the match started.
            currentRecord.warbands.Add(JsonUtility.FromJson<WarbandData>(JsonUtility.ToJson(warband)));
        }
    }

    public static void AddAction(ActionEvent action) {
        if (currentRecord != null) {
            currentRecord.events.Add(action);
        }
    }
}
