/*
 * Base ability. Each hook returns its input unchanged and Activate returns true, so subclasses
 * override only the hooks they change. An ability with no subclass therefore has no effect.
 */
using UnityEngine;

public class Ability
{
    public Character owner;
    public bool persistent;
    public string id;
    public string name;

    public virtual int ApplyToStat(Characteristic stat, int val)
    {
        return val;
    }

    public virtual bool Activate()
    {
        return true;
    }

    public virtual int Apply(string type, int val)
    {
        return val;
    }

    public virtual float Apply(string type, float val)
    {
        return val;
    }

    public virtual bool Apply(string type, bool val)
    {
        return val;
    }
}
