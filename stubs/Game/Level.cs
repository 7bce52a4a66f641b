// Stand-in for the map that the game loads and for its rider's moves, which no registry serves: the
// ramps, letters and riders that the mod looks up, built in code, and a jump off a ramp.
using UnityEngine;

/// <summary>
/// The map's ramp script. Loader reads both fields through reflection.
/// </summary>
public class QuarterVariables : MonoBehaviour
{
    public float preferredX;
    public float preferredZ;
}

public static class Level
{
    /// <summary>
    /// Two ramps (a line on X only, a line on Z only) and a plain child under "quarters", three
    /// letters under "letters", and the riders "Player_Human" and "Player_Networked".
    /// </summary>
    public static void Build()
    {
        Engine.Clear();
        var quarters = new GameObject("quarters");
        Child(quarters, "quarterX").AddComponent<QuarterVariables>().preferredX = 2;
        Child(quarters, "quarterZ").AddComponent<QuarterVariables>().preferredZ = 30;
        Child(quarters, "deck");

        var letters = new GameObject("letters");
        foreach (string letter in new[] { "U", "R", "M" })
            Child(letters, letter);

        Rider("Player_Human");
        Rider("Player_Networked");
    }

    public static GameObject Rider(string name)
    {
        var rider = new GameObject(name);
        rider.AddComponent<Rigidbody>();
        rider.AddComponent<Cyclist>();
        rider.AddComponent<Vehicle>().groundSpace = Child(rider, "groundSpace").transform;
        Child(rider, "Bike").AddComponent<Collider>();
        Child(rider, "back_wheel").AddComponent<Wheel>();
        Child(rider, "front_wheel").AddComponent<Wheel>();
        return rider;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// Rides up the ramp's 60° wall, leaves the ground with the given velocity and bunny hop, and
    /// passes the ramp's trigger with the "Bike" collider.
    /// </summary>
    public static void TakeOff(GameObject rider, GameObject ramp, Vector3 velocity, float bunnyHop = 1)
    {
        rider.transform.localEulerAngles = new Vector3(-60, 0, 0);
        rider.GetComponent<Vehicle>().groundSpace.localEulerAngles = new Vector3(-60, 0, 0);
        rider.GetComponent<Cyclist>().bunnyHopState = bunnyHop;
        rider.GetComponent<Rigidbody>().velocity = velocity;
        Engine.Step();
        Engine.Trigger(ramp, Bike(rider));
    }

    /// <summary>
    /// The rider's "Bike" collider, the one that passes triggers.
    /// </summary>
    public static Collider Bike(GameObject rider) => rider.transform.GetComponentsInChildren<Collider>()[0];

    /// <summary>
    /// Steps until the rider is back on the ground, and once more so that the landing is seen.
    /// </summary>
    public static void RideUntilLanded(GameObject rider)
    {
        while (rider.transform.position.y > 0)
            Engine.Step();
        Engine.Step();
    }
}
