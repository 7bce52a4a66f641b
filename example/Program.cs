// The game's part: loads the stand-in level, starts the mod as the game does, rides the human rider
// over both ramps and prints what the mod logs and draws.
using System;
using TransitionMod;
using UnityEngine;

Level.Build();
Loader.Load();
// Step begins with the pending Start calls, so the behaviours that Load added have started before
// the rider moves.
Engine.Step();

GameObject human = GameObject.Find("Player_Human");
Rigidbody body = human.GetComponent<Rigidbody>();
// The first collider under the rider, its "Bike" child, is the one handed to the ramp and letter
// triggers.
Collider bike = Level.Bike(human);

void Jump(string ramp, Vector3 velocity, string letter)
{
    QuarterPipe pipe = GameObject.Find(ramp).GetComponent<QuarterPipe>();
    Console.WriteLine($"-- jump off {ramp}, its line: preferredX {pipe.preferredX} preferredZ {pipe.preferredZ}");
    Level.TakeOff(human, pipe.gameObject, velocity);
    Console.WriteLine($"takeoff: velocity {body.velocity} position {human.transform.position}");
    Engine.Step();
    Console.WriteLine($"after the boosts: velocity {body.velocity}");
    for (int i = 0; i < 40; i++)
        Engine.Step();
    Console.WriteLine($"40 steps on: velocity {body.velocity} position {human.transform.position}");
    // The letter is passed while still airborne; the tests expect it to count only once the rider
    // lands.
    Engine.Trigger(GameObject.Find(letter), bike);
    Level.RideUntilLanded(human);
    Console.WriteLine($"landed: velocity {body.velocity} position {human.transform.position}");
    foreach (string text in Engine.DrawGUI())
        Console.WriteLine("HUD: " + text);
}

// Ten steps at 6 m/s along z on flat ground carry the rider 10 × 6 × 0.02 = 1.2 forward, with y
// held at 0.
body.velocity = new Vector3(0, 0, 6);
for (int i = 0; i < 10; i++)
    Engine.Step();
Jump("quarterX", new Vector3(0, 5.5f, 3), "U");
Jump("quarterZ", new Vector3(0, 5, 3), "R");
Console.WriteLine("Landing prediction resets: " + human.GetComponent<Cyclist>().landingPredictionResets);

var actions = new URMPlayerActions();
Console.WriteLine("Player actions: " + string.Join(", ", actions.Actions.ConvertAll(a => a.Name)));

Loader.Unload();
// FindObjectOfType searches only active objects, so this prints False once the Utilities component
// is gone.
Console.WriteLine("After Unload, Utilities present: " + (UnityEngine.Object.FindObjectOfType<Utilities>() != null));
