/*
 * Asset listing head options with bundle names, visual names and chances, plus hair chances;
 * WarriorTemplateData turns both chance lists into random tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HeadData {
    public int chance;
    public string bundle;
    public string visual;
}

[CreateAssetMenu(fileName="head_settings", menuName="Core/Head Settings", order=5)]
public class HeadSettings : ScriptableObject {
    public List<HeadData> heads;
    public List<int> hairChances;
}
