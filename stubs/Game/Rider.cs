// Stand-in for the game's rider types (Cyclist, Vehicle, Wheel), which no registry serves: only the
// members that the mod reads, in the global namespace as the game has them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class Cyclist : MonoBehaviour
{
    public float bunnyHopState;
    public bool bailed;
    public int landingPredictionResets;
    public List<string> gameModifiers = new List<string>();

    public void ResetLandingPrediction() => landingPredictionResets++;

    public void AddGameModifiers(string modifiers) => gameModifiers.Add(modifiers);
}

public class Vehicle : MonoBehaviour
{
    public Transform groundSpace;

    /// <summary>
    /// Speed along the bike's heading: negative when riding backward.
    /// </summary>
    public float speed
    {
        get
        {
            double yaw = transform.localEulerAngles.y * Mathf.Deg2Rad;
            Vector3 v = GetComponent<Rigidbody>().velocity;
            return (float)(v.x * Math.Sin(yaw) + v.z * Math.Cos(yaw));
        }
    }

    public new Type GetType() => new GameType(typeof(Vehicle), "zsEdyM}", nameof(speed));
}

public class Wheel : MonoBehaviour
{
    public Vector3 axis { get; set; } = new Vector3(1, 0, 0);
    public bool grounded => transform.root.position.y <= 0;

    public new Type GetType() => new GameType(typeof(Wheel), "q`idcOb", nameof(axis));
}

/// <summary>
/// Answers the game's own member name, as its build spells it, with the stand-in's property.
/// </summary>
class GameType : TypeDelegator
{
    readonly string gameName, ownName;

    public GameType(Type type, string gameName, string ownName) : base(type)
    {
        this.gameName = gameName;
        this.ownName = ownName;
    }

    protected override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder,
        Type returnType, Type[] types, ParameterModifier[] modifiers) =>
        typeImpl.GetProperty(name == gameName ? ownName : name, bindingAttr);
}
