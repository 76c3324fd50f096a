/*
 * Loads audio content from a fixed config and checks the resulting SceneAudioBehaviour. The tests
 * check that it exists, that it carries the configured values, and that it is gone after
 * unloading. Each test steps the load op until MoveNext returns false, reads AudioBhvr, and
 * unloads through op.LoadedContent before building the next config.
 */
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Tests;
using NUnit.Framework;

[QnDTestFixture]
public class SceneContentAudioTests
{
    public SceneContentAudioTests()
	{
	}

    [QnDSetup]
    public void Setup()
    {
    }

    [QnDTest]
    public void TestLoadAndUnload()
    {
        ContentConfig_Audio config = new ContentConfig_Audio(
            new ContentConfig( "DummyAudioName", "some_audio_file.mp3" ), 
            true, 1.0f, 1.0f, false, false, 0.5f );

        // The empty loop body steps the operation synchronously until MoveNext reports false, so
        // an operation that never finishes would hang the test.
        ILoadOp_Audio op = new LoadOp_Audio( config );
        while (op.MoveNext());

        SceneAudioBehaviour audioBehaviour = op.AudioBhvr;
        Assert.That(audioBehaviour, Is.Not.Null,
                    "Expected a SceneAudioBehaviour object" );

        IContentUnloadOp unload = op.LoadedContent.GetUnloadOp();
        while (unload.MoveNext());

        // The reference kept from before unload is compared with ==, so this passes only if that
        // operator reports the unloaded behaviour as null.
        Assert.That( audioBehaviour == null,
                    "Expected SceneAudioBehaviour was deleted" );
    }

    [QnDTest]
    public void TestConfig()
    {
        ContentConfig_Audio config = new ContentConfig_Audio(
            new ContentConfig( "DummyAudioName", "some_audio_file.mp3" ),
            true, 1.0f, 1.0f, false, false, 0.5f );

        ILoadOp_Audio op = new LoadOp_Audio( config );
        while (op.MoveNext());

        SceneAudioBehaviour audioBehaviour = op.AudioBhvr;
        Assert.That( audioBehaviour.threeD, Is.EqualTo(true),
                    "Expected config value is reflected on scene object" );
        Assert.That( audioBehaviour.maxDistance, Is.EqualTo(1.0f),
                    "Expected config value is reflected on scene object" );

        IContentUnloadOp unload = op.LoadedContent.GetUnloadOp();
        while (unload.MoveNext());

        // Only the first bool and the third argument differ from the first config (true to false,
        // 1.0 to 0.0), so the asserts below expect threeD and maxDistance to follow those two
        // arguments.
        config = new ContentConfig_Audio(
            new ContentConfig( "DummyAudioName", "some_audio_file.mp3" ),
            false, 1.0f, 0.0f, false, false, 0.5f );

        op = new LoadOp_Audio( config );
        while (op.MoveNext());

        audioBehaviour = op.AudioBhvr;
        Assert.That( audioBehaviour.threeD, Is.EqualTo(false),
                    "Expected config value is reflected on scene object" );
        Assert.That( audioBehaviour.maxDistance, Is.EqualTo(0.0f),
                    "Expected config value is reflected on scene object" );

        unload = op.LoadedContent.GetUnloadOp();
        while (unload.MoveNext());
    }
}
