/*
 * Checks that SceneContentLoadable<T> creates content of the given type through its load operation
 * and releases it through its unload operation, calling the content's Load and Unload once each. A
 * stub content type counts those calls. The test steps each operation until IsDone before reading
 * LoadedContent or the counters.
 */
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Tests;
using NUnit.Framework;

[QnDTestFixture]
public class SceneContentLoadableTests
{
    /// <summary>
    /// Stub content that only counts Load and Unload calls; every other member returns a fixed
    /// value, null or false, or ignores its input, so the counters are all the test can observe.
    /// </summary>
    private class ExampleSceneContent : ISceneContentLoadable
    {
        public int load_called = 0;
        public int unload_called = 0;

        //***** ISceneContent

        public string Name
        {
            get { return "ExampleSceneContent"; }
        }

        public string FullPath
        {
            get { return Name; }
        }

        public string InstanceID { get; set; }

        public int ContentLevel
        {
            get { return 0; }
        }

        public bool IsActive
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Unloads at once and hands back no operation, so a caller that tries to step the returned
        /// op would hit a null reference.
        /// </summary>
        public IContentUnloadOp GetUnloadOp()
        {
            Unload();
            return null;
        }

        public bool CanHandleInteraction( string categoryName )
        {
            return false;
        }

        public bool CanHandleInteraction(
                        bool targetParent, string childrenSearchPattern,
                        string categoryName )
        {
            return false;
        }

        public bool InteractionRequest( string categoryName,
                                    string methodName, params object[] parameters )
        {
            return false;
        }

        public bool InteractionRequest(
            bool targetParent, string childrenSearchPattern,
                string categoryName, string methodName, params object[] parameters)
        {
            return false;
        }

        public ISceneContent FindChild( string name )
        {
            return null;
        }

        public ISceneContent[] FindChildren( string name )
        {
            return null;
        }

        public ISceneContent Parent { get; set; }
        public ISceneContent[] Children { get; set; }

        public void AddChild( ISceneContent content )
        {}

        public void RemoveChild( ISceneContent content )
        {}

        //***** ISceneContentLoadable

        public event SceneContentInteractionDelegate ContentInteractionEvent;
        public event SceneContentInteractionRequestDelegate ContentInteractionRequest;

        public void Load( IContentConfig config )
        {
            load_called++;
        }

        public void Unload()
        {
            unload_called++;
        }
    }

    //***** main tests

    public SceneContentLoadableTests()
	{
	}

    [QnDSetup]
    public void Setup()
    {
    }

    [QnDTest]
    public void TestLoadAndUnload()
    {
        // A null config is passed; the stub's Load ignores its argument, so only the call count
        // matters here.
        IContentLoadOp op =
            SceneContentLoadable<ExampleSceneContent>.LoadOp( null );

        Assert.That(op, Is.Not.Null,
                    "Expected a load operation was returned");

        Assert.That(op.LoadedContent, Is.Null,
                    "Expected no content is loaded yet");

        while (op.IsDone==false )
            op.MoveNext();

        ISceneContent sceneContent = op.LoadedContent;

        Assert.That(sceneContent, Is.Not.Null,
                    "Expected a scene content was loaded");

        // If the loaded content were not the stub type, the as cast would yield null and the next
        // assert would throw rather than report a failure.
        ExampleSceneContent examplSpecificContent =
                                sceneContent as ExampleSceneContent;
        Assert.That( examplSpecificContent.load_called, Is.EqualTo(1),
                    "Expected load was called" );

        IContentUnloadOp unload_op =
            SceneContentLoadable<ExampleSceneContent>.UnloadOp( sceneContent );


        // Stepped until IsDone like the load; an unload_called of exactly 1 means the unload path
        // invoked Unload a single time.
        while (unload_op.IsDone==false)
            unload_op.MoveNext();

        Assert.That( examplSpecificContent.unload_called, Is.EqualTo(1),
                    "Expected unload was called" );
    }

}
