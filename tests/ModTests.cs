/*
 * Drives the mod end to end on the engine loop. Each test's constructor redirects the console into
 * a buffer, rebuilds the level, loads the mod and runs one Step so every Start has run. The test
 * then rides with Level.TakeOff, Engine.Step and Engine.Trigger and checks the log, the HUD labels
 * and the bodies' velocities and positions. The engine's object list and coroutines and the mod's
 * static fields are shared by all tests, which is why parallel runs are turned off for the
 * assembly. Expected numbers follow the fixed 0.02 s step and 9.81 gravity.
 */
using System;
using System.IO;
using System.Linq;
using TransitionMod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the stand-in level and loads the mod as the game does, then rides through
/// Engine.Step and Engine.Trigger and reads what the mod produced.
/// </summary>
public class ModTests
{
    readonly StringWriter log = new StringWriter();
    readonly GameObject human;
    readonly Rigidbody body;
    readonly Cyclist cyclist;

    public ModTests()
    {
        // Debug.Log writes to the console, so this buffer collects the mod's log for the Contains
        // checks.
        Console.SetOut(log);
        Level.Build();
        Loader.Load();
        Engine.Step();
        human = GameObject.Find("Player_Human");
        body = human.GetComponent<Rigidbody>();
        cyclist = human.GetComponent<Cyclist>();
    }

    static GameObject Find(string name) => GameObject.Find(name);

    static void Steps(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Step();
    }

    /// <summary>
    /// Single fails the test if no label, or more than one label, starts with the prefix, so each
    /// call also checks that the HUD draws that line once.
    /// </summary>
    static string Hud(string start) => Engine.DrawGUI().Single(text => text.StartsWith(start));

    /// <summary>
    /// SingleOrDefault gives null for a rider without a manager and throws if a rider carries two.
    /// </summary>
    static QuarterManager Manager(GameObject rider) => rider.transform.GetComponentsInChildren<QuarterManager>().SingleOrDefault();

    [Fact]
    public void LoadPutsPipesOnRampsAndASecondLoadReplacesTheFirst()
    {
        Assert.Contains("MODLOADER START", log.ToString());
        Assert.Contains("Jane Doe's Transition Mod loaded successfully!", log.ToString());
        Assert.NotNull(Loader.gameObject.GetComponent<Utilities>());
        Assert.NotNull(Loader.gameObject.GetComponent<CollectibleLetters>());
        QuarterPipe pipeX = Find("quarterX").GetComponent<QuarterPipe>(), pipeZ = Find("quarterZ").GetComponent<QuarterPipe>();
        // The pipes carry the values that Level.Build put on each ramp's QuarterVariables: 2 on X
        // for quarterX, 30 on Z for quarterZ.
        Assert.Equal((2f, 0f), (pipeX.preferredX, pipeX.preferredZ));
        Assert.Equal((0f, 30f), (pipeZ.preferredX, pipeZ.preferredZ));
        Assert.Null(Find("deck").GetComponent<QuarterPipe>());

        Utilities first = Loader.gameObject.GetComponent<Utilities>();
        Loader.Load();
        Assert.Contains("Mod was already loaded, unloading...", log.ToString());
        // Single also proves that the first Utilities is gone rather than kept beside the new one.
        Assert.NotSame(first, UnityEngine.Object.FindObjectsOfType<Utilities>().Single());
    }

    [Fact]
    public void UnloadRemovesTheSharedObjectButNotThePipes()
    {
        Loader.Unload();
        Assert.Null(UnityEngine.Object.FindObjectOfType<Utilities>());
        Assert.Null(UnityEngine.Object.FindObjectOfType<CollectibleLetters>());
        Assert.NotNull(Find("quarterX").GetComponent<QuarterPipe>());

        Loader.Load();
        Loader._unload();
        Assert.Null(UnityEngine.Object.FindObjectOfType<Utilities>());
    }

    [Fact]
    public void RampRegistersEachRiderOnceAndFollowsHitTriggerRules()
    {
        GameObject networked = Find("Player_Networked");
        Engine.Trigger(Find("quarterX"), Level.Bike(human));
        Engine.Trigger(Find("quarterX"), Level.Bike(networked));
        Engine.Trigger(Find("quarterX"), Level.Bike(human));

        // Three passes from two riders: the expected two "transition" entries on each cyclist
        // match one per registered rider, so the human's second pass adds nothing.
        Assert.Same(human.transform, QuarterManager.mainPlayer);
        Assert.NotNull(Manager(networked));
        Assert.Equal(new[] { "transition", "transition" }, cyclist.gameModifiers);
        Assert.Equal(2, networked.GetComponent<Cyclist>().gameModifiers.Count);

        QuarterManager manager = Manager(human);
        Assert.Same(Find("quarterX").GetComponent<QuarterPipe>(), manager.activeQuarter);
        Engine.Trigger(Find("quarterZ"), Level.Bike(human));
        Engine.Trigger(Find("quarterX"), Level.Bike(human));
        // After switching to quarterZ, passing quarterX again right away leaves quarterZ active.
        Assert.Same(Find("quarterZ").GetComponent<QuarterPipe>(), manager.activeQuarter);

        // Only the "Bike" collider makes the manager read the rider's parts again.
        UnityEngine.Object.Destroy(human.GetComponent<Vehicle>());
        Vehicle replaced = human.AddComponent<Vehicle>();
        Collider wheel = Find("back_wheel").AddComponent<Collider>();
        // A collider on back_wheel is not the "Bike", so the manager keeps the Vehicle it read
        // before.
        Engine.Trigger(Find("quarterX"), wheel);
        Assert.NotSame(replaced, manager.vehicle);
        // Level.Bike still returns the Bike child's collider, since Bike comes before back_wheel
        // among the rider's children.
        Engine.Trigger(Find("quarterX"), Level.Bike(human));
        Assert.Same(replaced, manager.vehicle);
    }

    [Fact]
    public void OtherRootsAreIgnoredAndNetworkedRidersGrabNoLetter()
    {
        GameObject other = Level.Rider("Player_Other");
        Engine.Trigger(Find("quarterX"), Level.Bike(other));
        // Player_Other is neither of the two rider names the level builds, and the ramp gives it
        // no manager.
        Assert.Null(Manager(other));

        Engine.Trigger(Find("U"), Level.Bike(Find("Player_Networked")));
        Steps(2);
        Assert.Equal("Letters collected: 0/3", Hud("Letters"));
    }

    [Fact]
    public void HudShowsHalfTheRiseForTheMainPlayerAndABailEndsTheJump()
    {
        // Registering the networked rider first checks that the HUD still follows the human.
        Engine.Trigger(Find("quarterX"), Level.Bike(Find("Player_Networked")));
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 6, 0), 0);
        float start = human.transform.position.y, peak = start;
        while (human.transform.position.y > 0)
        {
            peak = Math.Max(peak, human.transform.position.y);
            Engine.Step();
        }
        Engine.Step();
        // The HUD reports half the rise above the takeoff height; after a single jump, Height, Max
        // and Avg all match.
        string height = ((peak - start) / 2).ToString("0.0");
        Assert.Equal($"Height: {height}m Max: {height}m Avg: {height}m", Hud("Height"));

        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 10, 0), 0);
        Steps(15);
        // Seventeen steps into a 10 m/s jump the rider is about 2.8 m up; the Avg moving off the
        // first jump's value while still airborne shows that the bail closed this jump.
        cyclist.bailed = true;
        Engine.Step();
        Assert.True(human.transform.position.y > 0);
        Assert.DoesNotContain($"Avg: {height}m", Hud("Height"));
    }

    [Fact]
    public void JumpUnderHalfAMetreSetsTheMaxButNotTheAverage()
    {
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 2, 0), 0);
        Level.RideUntilLanded(human);
        // TakeOff's step leaves 2 − 0.196 ≈ 1.80 m/s upward, a further rise of about
        // 1.80²/(2·9.81) ≈ 0.17 m, shown halved as 0.1; so small a jump sets Max but leaves Avg at
        // 0.0.
        Assert.Equal("Height: 0.1m Max: 0.1m Avg: 0.0m", Hud("Height"));
    }

    [Fact]
    public void AverageFollowsTheLatestSixtyJumps()
    {
        // Jumps 0–49 leave at 5 m/s and 50–110 at 8, so the latest sixty are all the same 8 m/s
        // jump and Avg must equal its height.
        for (int jump = 0; jump < 111; jump++)
        {
            Level.TakeOff(human, Find("quarterX"), new Vector3(0, jump < 50 ? 5 : 8, 0), 0);
            Level.RideUntilLanded(human);
        }
        string hud = Hud("Height");
        string height = hud.Split(' ')[1];
        Assert.EndsWith("Avg: " + height, hud);
    }

    [Theory]
    [InlineData(1f, 0f, -60f, true)]
    [InlineData(0.4f, 0f, -60f, false)]
    [InlineData(1f, 1f, -60f, false)]
    [InlineData(1f, 0f, 0f, false)]
    public void LaunchBoostAddsThreeAlongTheVelocityOnceWithABunnyHop(float bunnyHop, float wheelAxisUp, float pitch, bool boosted)
    {
        Find("back_wheel").GetComponent<Wheel>().axis = new Vector3(1 - wheelAxisUp, wheelAxisUp, 0);
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 6, 8), bunnyHop);
        // TakeOff pitched the rider to −60; the last row sets it level instead.
        human.transform.localEulerAngles = new Vector3(pitch, 0, 0);
        // before is read after TakeOff's own step, about (0, 5.80, 8); its normalized z is 8/9.88
        // ≈ 0.81, so a boost adds about 2.43 to z, and only once over the two steps.
        Vector3 before = body.velocity;
        Steps(2);
        Assert.Equal(before.z + (boosted ? before.normalized.z * 3 : 0), body.velocity.z, 4);
    }

    [Fact]
    public void CarryOverBoostFollowsTheSignOfTheSpeedOnceAJump()
    {
        // Registered on the ground, so the manager has seen the ground's forward (0, 0.87, 0.5).
        Engine.Trigger(Find("quarterX"), Level.Bike(human));
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 6, 0), 0);
        Engine.Step();
        // With zero speed along the heading, the first airborne step adds nothing to z.
        Assert.Equal(0f, body.velocity.z);
        body.velocity = new Vector3(0, body.velocity.y, 1);
        float rising = body.velocity.y;
        Steps(2);
        // Speed 1 gains 1.25 in the direction of its sign, giving 2.25; the reverse jump below
        // goes from −3 to −4.25.
        Assert.Equal(2.25f, body.velocity.z, 4);
        // y shows only two gravity steps, so the boost changes z alone.
        Assert.Equal(rising - 2 * 9.81f * Time.fixedDeltaTime, body.velocity.y, 4);

        Level.RideUntilLanded(human);
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 6, -3), 0);
        Steps(2);
        Assert.Equal(-4.25f, body.velocity.z, 4);

        // Leaving the ground without passing a ramp gives no boost.
        Level.RideUntilLanded(human);
        body.velocity = new Vector3(0, 6, -3);
        Steps(2);
        Assert.Equal(-3f, body.velocity.z, 4);
    }

    [Theory]
    [InlineData("quarterX", true)]
    [InlineData("quarterZ", false)]
    public void SteersTowardTheRampLineFromTheTenthAirborneStep(string ramp, bool onX)
    {
        QuarterPipe pipe = Find(ramp).GetComponent<QuarterPipe>();
        float line = onX ? pipe.preferredX : pipe.preferredZ;
        Func<Vector3, float> axis = v => onX ? v.x : v.z, across = v => onX ? v.z : v.x;
        Level.TakeOff(human, Find(ramp), new Vector3(2, 25, 2), 0);
        Steps(9);
        float before = axis(human.transform.position), acrossBefore = across(human.transform.position);
        // TakeOff's step plus nine more leave the velocity along the ramp's axis untouched at 2.
        Assert.Equal(2f, axis(body.velocity));
        Engine.Step();
        Assert.Equal(2 * 0.985f, axis(body.velocity), 4);
        // On the next step that velocity drops by 1.5% and the position moves 1.5% of the way
        // toward the line: for quarterX, from x = 0.40, 0.40 + (2 − 0.40)·0.015 + 1.97·0.02 ≈
        // 0.46.
        Assert.Equal(before + (line - before) * 0.015f + 2 * 0.985f * 0.02f, axis(human.transform.position), 4);
        Assert.Equal(acrossBefore + 2 * 0.02f, across(human.transform.position), 4);

        Level.RideUntilLanded(human);
        Assert.Equal(3, cyclist.landingPredictionResets);
    }

    [Fact]
    public void NoSteeringWithinAFifthOfTheLine()
    {
        // z = 29.9 is 0.1 from quarterZ's line at 30, and with no horizontal velocity only
        // steering could change z.
        human.transform.position = new Vector3(0, 0, 29.9f);
        Level.TakeOff(human, Find("quarterZ"), new Vector3(0, 6, 0), 0);
        Steps(12);
        Assert.Equal(29.9f, human.transform.position.z, 4);
    }

    [Fact]
    public void LettersSpinSixtyDegreesASecond()
    {
        float start = Find("U").transform.localEulerAngles.y;
        // 50 steps × 0.02 s = 1 s, so the letter turns by 60°.
        Steps(50);
        Assert.Equal(start + 60f, Find("U").transform.localEulerAngles.y, 3);
    }

    [Fact]
    public void LetterGrabbedInTheAirCountsOnLandingAndANewGrabReplacesIt()
    {
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 6, 0), 0);
        Steps(5);
        Engine.Trigger(Find("U"), Level.Bike(human));
        Engine.Trigger(Find("R"), Level.Bike(human));
        Steps(5);
        Assert.Equal("Letters collected: 0/3", Hud("Letters"));
        Level.RideUntilLanded(human);
        Assert.Equal("Letters collected: 1/3", Hud("Letters"));
        // Passing R after U replaces the held letter: R is the one counted and removed on landing,
        // while U stays in the level.
        Assert.Null(Find("R"));
        Assert.NotNull(Find("U"));

        // A letter that triggers twice in a two-second flight still counts: the window stays 3 s.
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, 10, 0), 0);
        Engine.Trigger(Find("M"), Level.Bike(human));
        Engine.Trigger(Find("M"), Level.Bike(human));
        Level.RideUntilLanded(human);
        Assert.Equal("Letters collected: 2/3", Hud("Letters"));
    }

    [Theory]
    [InlineData(6f, true)]
    [InlineData(25f, false)]
    public void LetterIsDroppedOnABailAndGivenUpAfterThreeSeconds(float upSpeed, bool bail)
    {
        // 6 m/s with a bail tests the drop; 25 m/s without one stays up about 2·25/9.81 ≈ 5.1 s,
        // past the 3 s window; neither case counts the letter.
        Level.TakeOff(human, Find("quarterX"), new Vector3(0, upSpeed, 0), 0);
        Engine.Trigger(Find("U"), Level.Bike(human));
        cyclist.bailed = bail;
        Steps(2);
        cyclist.bailed = false;
        Level.RideUntilLanded(human);
        Assert.Equal("Letters collected: 0/3", Hud("Letters"));
    }

    [Fact]
    public void PlayerActionSetHasThreeNamedActions()
    {
        var actions = new URMPlayerActions();
        Assert.Equal(new[] { "Respawn", "QuickRestart", "CustomSpawn" }, actions.Actions.Select(a => a.Name));
    }

    [Fact]
    public void MissingVehicleDestroysTheManagerAndMissingCyclistIsSkipped()
    {
        // The new "Player_Human" comes after the first in the object list, so GameObject.Find
        // still returns the original, and this rider is reached only through noVehicle.
        GameObject noVehicle = Level.Rider("Player_Human"), noCyclist = Find("Player_Networked");
        // Destroy acts at once here, so the triggers below already see no Vehicle and no Cyclist.
        UnityEngine.Object.Destroy(noVehicle.GetComponent<Vehicle>());
        UnityEngine.Object.Destroy(noCyclist.GetComponent<Cyclist>());
        Engine.Trigger(Find("quarterX"), Level.Bike(noVehicle));
        Engine.Trigger(Find("quarterX"), Level.Bike(noCyclist));
        noCyclist.GetComponent<Rigidbody>().velocity = new Vector3(0, 5, 0);
        Steps(3);
        // The missing Vehicle is expected to surface in the log as a NullReferenceException and
        // cost that rider its manager, while the rider without a Cyclist keeps its manager through
        // three airborne steps.
        Assert.Contains("ERROR: System.NullReferenceException", log.ToString());
        Assert.Null(Manager(noVehicle));
        Assert.NotNull(Manager(noCyclist));
    }
}
