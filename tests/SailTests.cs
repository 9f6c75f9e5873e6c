using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

// Job 13 (sail): aboard, the anchor, the mast, the tiller, the storm and the shoal; the rules under them: the
// water's plane and the boat's mass from its parts' materials.
public class SailTests
{
    [Fact]
    public void AboardRaiseTheAnchorTurnTheMastSteerMeetTheStormDropTheAnchorAndGetMovedOffTheShoal()
    {
        Game.Start(Scenes.MainMenu);
        Game.Do(Game.IntoTheGame);
        var boat = Object.FindFirstObjectByType<Boat>().transform;
        var body = boat.GetComponent<Rigidbody>();
        var anchor = boat.GetComponentInChildren<Anchor>();
        var player = NetworkClient.localPlayer.GetComponent<Player>();
        var ocean = Object.FindFirstObjectByType<WavesGenerator>();
        bool Stopped() => boat.GetComponent<BoatController>().isStopped;

        // Aboard a level boat whose floors' centres float 0.16 m under the waves; it starts anchored.
        Assert.True(player.GetComponent<PlayerBoatFollower>().IsOnBoat && anchor.hasBeenLaunch && Stopped());
        Assert.True(Vector3.Angle(boat.up, Vector3.up) < 5f);
        Assert.InRange(ocean.GetWaterHeight(boat.position) - boat.position.y, 0.06f, 0.26f);
        // The buoy, turned, floats on with its heading.
        var buoy = Game.Find("Buoy").transform.Find("Model");
        buoy.rotation = Quaternion.Euler(0f, 90f, 0f);

        // The winch: the anchor comes back up (no longer a body), is stowed, and the boat sails east, the player on it.
        Game.Do("aim Boat(Clone)/Anchor(Clone)/AnchorBase", "frames 2", "press e", "frames 1");
        Assert.True(anchor.hasBeenLaunch && anchor.currentAnchor.GetComponent<Rigidbody>() == null);
        Game.Do("seconds 3");
        Assert.False(anchor.hasBeenLaunch || Stopped() || anchor.currentAnchor != null);
        Assert.Equal(90f, buoy.eulerAngles.y, 1f);
        Assert.True(boat.Find("Anchor(Clone)/AnchorModel").gameObject.activeSelf);
        var (from, offset) = (boat.position, player.transform.position - boat.position);
        Game.Do("seconds 3");
        Assert.True(boat.position.x - from.x > 1.5f && Vector3.Distance(offset, player.transform.position - boat.position) < 0.05f);

        // The mast turned into the wind (left arrow) loses the sail's pull; turned away from it (right), it pulls harder.
        var speed = body.linearVelocity.magnitude;
        Game.Do("hold leftArrow", "seconds 3", "release leftArrow", "seconds 4");
        Assert.True(body.linearVelocity.magnitude < 0.25f);
        Game.Do("hold rightArrow", "seconds 6", "release rightArrow", "seconds 3");
        Assert.True(body.linearVelocity.magnitude > speed * 1.2f);

        // The tiller taken, d turns it all the way and the rudder with it; the boat turns to starboard; let go.
        Game.Do("aim Boat(Clone)/Tiller(Clone)/Wheel", "frames 2", "press e", "hold d", "seconds 2", "release d");
        Assert.True(player.isInteracting && boat.GetComponentInChildren<Tiller>().CurrentRotation == 360f);
        Assert.Equal(-55f, Mathf.DeltaAngle(0f, boat.Find("Tiller(Clone)/Rudder/RudderBlade").localEulerAngles.y), 1);
        Game.Do("seconds 4", "aim Boat(Clone)/Tiller(Clone)/Wheel", "frames 2", "press e", "frames 1");
        Assert.False(player.isInteracting);
        Assert.InRange(boat.eulerAngles.y, 120f, 170f);

        // South-east, into the storm: the wind rises from its calm 0.1.
        Game.Do("seconds 10");
        Assert.True(ocean.wavesSettings.local.windSpeed > 2.5f);

        // The anchor dropped: the boat brakes to a stop.
        Game.Do("aim Boat(Clone)/Anchor(Clone)/AnchorBase", "frames 2", "press e", "seconds 3");
        // (It still rides the storm's waves up and down.)
        Assert.True(anchor.hasBeenLaunch && Stopped() && Vector3.ProjectOnPlane(body.linearVelocity, Vector3.up).magnitude < 0.2f);

        // Still on the shoal by the island's cliff: the boat is moved clear of the land, anchored, the player aboard.
        boat.position = new Vector3(22.4f, -0.16f, 0f);
        Game.Do("seconds 6");
        Assert.True(Vector3.Distance(boat.position, new Vector3(22.4f, 0f, 0f)) > 2f && anchor.hasBeenLaunch);
        Assert.True(Vector3.Distance(player.transform.position, boat.position) < 1f);
    }

    [Fact]
    public void TheWaterPlaneIsFittedThroughTheCornersAndTheMassAndItsCentreComeFromThePartsMaterials()
    {
        // Corners on y = 0.5 x - 0.25 z + 1: the centre is their mean, the normal (-0.5, 1, 0.25) normalised.
        var corners = new[] { (-1f, -1f), (1f, -1f), (1f, 1f), (-1f, 1f) }.Select(c => new Vector3(c.Item1, 0.5f * c.Item1 - 0.25f * c.Item2 + 1f, c.Item2)).ToList();
        Buoyancy.Fit.Plane(corners, out var center, out var normal);
        Assert.True(Vector3.Distance(Vector3.up, center) < 1e-5f && Vector3.Angle(new Vector3(-0.5f, 1f, 0.25f), normal) < 0.01f);
        // Points on a line span no area: a flat plane.
        Buoyancy.Fit.Plane(new List<Vector3> { Vector3.zero, Vector3.one, Vector3.one * 2f }, out _, out normal);
        Assert.Equal(Vector3.up, normal);

        // A wooden floor (1 m3 at 500 kg/m3) and, 2 m ahead on top, the metal anchor's winch (0.036 m3 at 7800), a
        // quarter solid; their connectors weigh nothing.
        Game.Start(Scenes.Splash);
        using (Engine.Assets()) BoatPrefab.SetUp();
        var boat = new GameObject("Boat", typeof(Rigidbody), typeof(Boat)).GetComponent<Boat>();
        boat.solidFraction = 0.25f;
        // With no part there is nothing to weigh: the body keeps its mass and centre.
        Fields.Set(boat, "rb", boat.GetComponent<Rigidbody>());
        boat.ComputeMassFromVolume();
        Assert.Equal((1f, Vector3.zero), (boat.GetComponent<Rigidbody>().mass, boat.GetComponent<Rigidbody>().centerOfMass));
        Object.Instantiate(BoatPrefab.BuildDatas.Single(d => d.buildName == "Floor").prefab, boat.transform);
        Object.Instantiate(BoatPrefab.BuildDatas.Single(d => d.buildName == "Anchor").prefab, boat.transform).transform.localPosition = new Vector3(0f, 1f, 2f);
        boat.ComputeMassFromVolume();
        var body = boat.GetComponent<Rigidbody>();
        Assert.Equal(0.25f * (500f + 0.036f * 7800f), body.mass, 2);
        Assert.True(Vector3.Distance(new Vector3(0f, 0.65f, 2f) * (70.2f / 195.2f), body.centerOfMass) < 1e-3f);
    }
}
