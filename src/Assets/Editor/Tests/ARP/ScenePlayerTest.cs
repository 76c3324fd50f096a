/*
 * Checks which scene contents an "Audio"/"Play" interaction request reaches, for exact paths, an
 * empty path and wildcard patterns. The test builds a small tree of SceneContent_GameObject nodes.
 * Each node carries its own counting audio interaction, which is recorded in a map keyed by the
 * node. Each case zeroes every counter, sends one request to the player and hands the expected
 * nodes to AssertPlaySoundCounters, which requires those nodes to have played once and every other
 * node to still be at zero. At the end the player is unloaded, the coroutine waits for that to
 * finish, and then the player's GameObject is destroyed.
 */
using UnityEngine;

using eldalio.Tests;
using NUnit.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zenvoro.Content;
using Zenvoro.Content.ARP;

[QnDTestFixture]
public class ScenePlayerTests {

    public ScenePlayerTests() {
    }

    [QnDSetup]
    public void Setup() {
    }

    /// <summary>
    /// Test double for the audio interaction. It only counts PlaySound calls; pause and stop do
    /// nothing, and GetUnloadOp returns null.
    /// </summary>
    private class TestSceneContentInteraction_Audio : ISceneContentInteraction, ISceneContentInteraction_Audio {

        /// <summary>
        /// Public so the assertion helper can read it directly. It only goes up by one per
        /// PlaySound call, so a value of 2 would mean the same node was matched twice by one
        /// request.
        /// </summary>
        public int PlaySoundCounter = 0;

        public TestSceneContentInteraction_Audio() {
        }

        public void PlaySound() {
            PlaySoundCounter = PlaySoundCounter + 1;
        }

        public void PauseSound() {
        }

        public void StopSound() {
        }

        public eldalio.Operations.ISimpleOp GetUnloadOp() {
            return null;
        }

        /// <summary>
        /// Called between cases so that each request is judged on its own calls only.
        /// </summary>
        public void ResetCounters() {
            PlaySoundCounter = 0;
        }
    }

    [QnDTest]
    public IEnumerator TestInteractionRequests() {

        ARPScenePlayer player = null;

        SceneContent sc_a = null;
        SceneContent sc_a_b1 = null;
        SceneContent sc_a_b2 = null;
        SceneContent sc_a_b1_c1 = null;
        SceneContent sc_a_b1_c2 = null;
        SceneContent sc_a_b1_c1_d1 = null;
        SceneContent sc_b = null;

        Dictionary<SceneContent, TestSceneContentInteraction_Audio> interactionMap = null;

        Func<string, SceneContent, SceneContent> createSC = (cb_name, cb_parent) => {
            var sc = new SceneContent_GameObject(null, true);
            sc.SetName(cb_name);
            var tci = new TestSceneContentInteraction_Audio();
            sc.AddSceneContentInteraction(tci);
            interactionMap.Add(sc, tci);
            if(cb_parent != null) {
                cb_parent.AddChild(sc);
            }
            return sc;
        };

        // Zeroes every registered interaction, including nodes that were not expected in the
        // previous case.
        Action resetCounters = () => {
            foreach(var m in interactionMap) {
                m.Value.ResetCounters();
            };
        };

        interactionMap = new Dictionary<SceneContent, TestSceneContentInteraction_Audio>();

        // Resulting tree: a has children b1 and b2, b1 has children c1 and c2, c1 has child d1; b
        // is a second root with no children.
        sc_a = createSC("a", null);
        sc_a_b1 = createSC("b1", sc_a);
        sc_a_b2 = createSC("b2", sc_a);
        sc_a_b1_c1 = createSC("c1", sc_a_b1);
        sc_a_b1_c2 = createSC("c2", sc_a_b1);
        sc_a_b1_c1_d1 = createSC("d1", sc_a_b1_c1);
        sc_b = createSC("b", null);

        player = ARPScenePlayer.Create("TestInteractionRequests");

        // Only the two roots are given to the player; the other nodes are reached through their
        // parents.
        player.AddContent(sc_a);
        player.AddContent(sc_b);

        // Baseline: nothing may have played just from building the tree or adding it to the
        // player.
        resetCounters();
        AssertPlaySoundCounters("Initial test should be 0 ", interactionMap);

        // A bare name hits only the root with that name and none of its descendants.
        player.InteractionRequest("b", "Audio", "Play");
        AssertPlaySoundCounters("Call 'b' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_b, 1));
        resetCounters();
        player.InteractionRequest("a", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a, 1));
        resetCounters();
        // An empty path is expected to hit each root once but no child.
        player.InteractionRequest(string.Empty, "Audio", "Play");
        AssertPlaySoundCounters("Call '' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_b, 1));
        resetCounters();

        // "b1" is not a root name, so the expectation is that nothing plays; paths are resolved
        // from the roots, not by searching names anywhere in the tree.
        player.InteractionRequest("b1", "Audio", "Play");
        AssertPlaySoundCounters("Call 'b1' ", interactionMap);

        resetCounters();
        // Slash-separated segments walk down the tree; only the last node named is hit, not the
        // nodes along the way.
        player.InteractionRequest("a/b1", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/b1' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1));
        resetCounters();
        player.InteractionRequest("a/b1/c1", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/b1/c1' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1));

        resetCounters();
        player.InteractionRequest("a/*", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/*' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b2, 1));
        resetCounters();
        player.InteractionRequest("a/**", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/**' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1_d1, 1));

        resetCounters();
        player.InteractionRequest("a/b1/*", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/b1/*' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c2, 1));
        resetCounters();
        player.InteractionRequest("a/b1/**", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/b1/**' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1_d1, 1));

        resetCounters();
        // A star glued to a name is expected to hit the named node plus its direct children; "a*"
        // gives a, b1 and b2, and "a/b1*" gives b1, c1 and c2.
        player.InteractionRequest("a*", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a*' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b2, 1));
        resetCounters();
        player.InteractionRequest("a/b1*", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/b1*' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c2, 1));
        resetCounters();
        // A double star glued to a name is expected to hit the named node and all of its
        // descendants; for "a**" that is all six nodes under and including a.
        player.InteractionRequest("a**", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a**' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1_d1, 1));
        resetCounters();
        player.InteractionRequest("a/b1**", "Audio", "Play");
        AssertPlaySoundCounters("Call 'a/b1**' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1_d1, 1));

        resetCounters();
        // A lone "*" expects both roots plus a's children b1 and b2, and not c1, c2 or d1. A lone
        // "**" expects all seven nodes.
        player.InteractionRequest("*", "Audio", "Play");
        AssertPlaySoundCounters("Call '*' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_b, 1));
        resetCounters();
        player.InteractionRequest("**", "Audio", "Play");
        AssertPlaySoundCounters("Call '**' ", interactionMap, 
                                new KeyValuePair<SceneContent, int?>(sc_a, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c2, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_a_b1_c1_d1, 1), 
                                new KeyValuePair<SceneContent, int?>(sc_b, 1));

        resetCounters();

        // Unloading is waited on across frames by yielding until IsUnloaded is true, and only then
        // is the GameObject destroyed.
        player.Unload();
        while(!player.IsUnloaded) yield return false;

        UnityEngine.Object.Destroy(player.gameObject);
    }

    /// <summary>
    /// Any node not listed in expectedVals is required to have a counter of 0. A listed node with a
    /// null value is excluded from that zero check but is not itself checked.
    /// </summary>
    void AssertPlaySoundCounters(string msgPrefix, Dictionary<SceneContent, TestSceneContentInteraction_Audio> interactionMap, params KeyValuePair<SceneContent, int?>[] expectedVals) {
        
        Assert.NotNull(interactionMap, msgPrefix + "no input map provided");

        // The params array is null only when a caller passes null explicitly; an empty array keeps
        // the Any and loop calls below working.
        if(expectedVals == null) {
            expectedVals = new KeyValuePair<SceneContent, int?>[0];
        }

        // Builds a sorted "path:count" listing of the actual counters and of the expected ones,
        // with NULL for an unchecked entry. Every failure message carries both listings, so the
        // whole state can be compared at a glance.
        string dmsg = string.Empty;
        dmsg = dmsg + "\nHave:\t['" + 
               string.Join("','", interactionMap.Select(m=>(string.Empty + m.Key.FullPath + ":" + m.Value.PlaySoundCounter)).OrderBy(c=>c).ToArray()) + "']";
        dmsg = dmsg + "\nExp:\t['" + 
               string.Join("','", expectedVals.Select(m=>(string.Empty + m.Key.FullPath + ":" + (!m.Value.HasValue?"NULL":(string.Empty+m.Value.Value)))).OrderBy(c=>c).ToArray()) + "']";
        dmsg = dmsg + "\n";

        // Fails if any expected node was never registered in the map, before any counter is read.
        Assert.False(expectedVals.Any(v=>!interactionMap.ContainsKey(v.Key)), msgPrefix + "could not find all expected vals in map" + dmsg);

        for(int i=0; i<expectedVals.Length; i++) {
            int? chkVal = expectedVals[i].Value;
            if(chkVal.HasValue) {
                Assert.That(interactionMap[expectedVals[i].Key].PlaySoundCounter, Is.EqualTo(chkVal.Value), msgPrefix + "expected PlaySoundCounter" + dmsg);
            }
        }

        // Example: for the 'b' case only b is expected, so a, b1, b2, c1, c2 and d1 must all read
        // 0 here. Keys are matched with ==, the same comparison the Any check above uses.
        foreach(var m in interactionMap.Where(m=> !expectedVals.Any(ev=>ev.Key == m.Key))) {
            Assert.That(m.Value.PlaySoundCounter, Is.EqualTo(0), msgPrefix + "non expected value for " + m.Key.FullPath + " should be 0" + dmsg);
        }
    }

}
