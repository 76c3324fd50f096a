/*
 * Checks the parent/child tree of scene content nodes and the path search that runs over it.
 * TestChildParenting builds a chain of nodes. It checks Name, Parent and the slash-joined
 * FullPath, then moves a node with the Parent setter and tries two moves that would form a loop.
 * TestChildSearches builds a small branching tree and checks the Children list of each node. It
 * then runs many FindChildren patterns, with literal names, '*' and '**'. Both tests send their
 * checks through AssertChildren and AssertChildrenSearch, which end in CompareChildren, an
 * order-independent comparison. Each test builds its own nodes, and Setup holds no state.
 */
namespace Zenvoro.Content
{
    using eldalio.Tests;
    using System;
    using NUnit.Framework;
    using System.Linq;
    using System.Linq.Expressions;

    // attribute to mark to this class as containing tests
    [QnDTestFixture] 
    public class SceneContentTests
    {
        /// <summary>
        /// The body is empty, so a test can't depend on anything another test built or changed.
        /// </summary>
        [QnDSetup]
        public void Setup()
        {
            // call before each test
        }

        /// <summary>
        /// Uses a six-deep chain a-b-c-d-e-f. After each parenting step it asserts every node's
        /// Parent and FullPath, so one step can't go wrong unseen.
        /// </summary>
        [QnDTest]
        public void TestChildParenting()
        {
            // Local builder that makes one SceneContent_GameObject, names it, and attaches it
            // through AddChild when a parent is given. A null parent leaves a root. The Parent
            // asserts below expect AddChild to set the child's Parent.
            Func<string, SceneContent, SceneContent> createSolo = (cb_name, cb_parent) =>
            {
                SceneContent child = new SceneContent_GameObject(null, true);
                child.SetName(cb_name);
                if (cb_parent != null)
                {
                    cb_parent.AddChild(child);
                }
                return child;
            };

            SceneContent a = createSolo("a", null);
            SceneContent b = createSolo("b", a);
            SceneContent c = createSolo("c", b);
            SceneContent d = createSolo("d", c);
            SceneContent e = createSolo("e", d);
            SceneContent f = createSolo("f", e);

            Assert.That(a.Name, Is.EqualTo("a"), "initial a content name");
            Assert.That(b.Name, Is.EqualTo("b"), "initial b content name");
            Assert.That(c.Name, Is.EqualTo("c"), "initial c content name");
            Assert.That(d.Name, Is.EqualTo("d"), "initial d content name");
            Assert.That(e.Name, Is.EqualTo("e"), "initial e content name");
            Assert.That(f.Name, Is.EqualTo("f"), "initial f content name");

            // The root made with a null parent must report a null Parent, not itself or some
            // default node.
            Assert.That(a.Parent, Is.EqualTo(null), "initial a parent");
            Assert.That(b.Parent, Is.EqualTo(a), "initial b parent");
            Assert.That(c.Parent, Is.EqualTo(b), "initial c parent");
            Assert.That(d.Parent, Is.EqualTo(c), "initial d parent");
            Assert.That(e.Parent, Is.EqualTo(d), "initial e parent");
            Assert.That(f.Parent, Is.EqualTo(e), "initial f parent");

            // FullPath is expected to be the names from the root down, joined by '/', with no
            // leading slash. The root is just "a", and f is "a/b/c/d/e/f".
            Assert.That(a.FullPath, Is.EqualTo("a"), "initial a full path");
            Assert.That(b.FullPath, Is.EqualTo("a/b"), "initial b full path");
            Assert.That(c.FullPath, Is.EqualTo("a/b/c"), "initial c full path");
            Assert.That(d.FullPath, Is.EqualTo("a/b/c/d"), "initial d full path");
            Assert.That(e.FullPath, Is.EqualTo("a/b/c/d/e"), "initial e full path");
            Assert.That(f.FullPath, Is.EqualTo("a/b/c/d/e/f"), "initial f full path");

            // Moves d, together with its subtree, from under c to under a. c keeps only its link
            // to b. Neither e nor f is touched, yet their paths must change to "a/d/e" and
            // "a/d/e/f", so FullPath has to follow the current parent chain.
            d.Parent = a;
            Assert.That(a.Parent, Is.EqualTo(null), "a/d a parent");
            Assert.That(b.Parent, Is.EqualTo(a), "a/d b parent");
            Assert.That(c.Parent, Is.EqualTo(b), "a/d c parent");
            Assert.That(d.Parent, Is.EqualTo(a), "a/d d parent");
            Assert.That(e.Parent, Is.EqualTo(d), "a/d e parent");
            Assert.That(f.Parent, Is.EqualTo(e), "a/d f parent");

            Assert.That(a.FullPath, Is.EqualTo("a"), "a/d a full path");
            Assert.That(b.FullPath, Is.EqualTo("a/b"), "a/d b full path");
            Assert.That(c.FullPath, Is.EqualTo("a/b/c"), "a/d c full path");
            Assert.That(d.FullPath, Is.EqualTo("a/d"), "a/d d full path");
            Assert.That(e.FullPath, Is.EqualTo("a/d/e"), "a/d e full path");
            Assert.That(f.FullPath, Is.EqualTo("a/d/e/f"), "a/d f full path");

            // After the move the chain is a-d-e-f, so f descends from a and this assignment would
            // make a loop. The test expects no exception and no change at all: a stays a root and
            // every path stays as it was after the move.
            a.Parent = f;
            Assert.That(a.Parent, Is.EqualTo(null), "a/d a fail test #1 parent");
            Assert.That(b.Parent, Is.EqualTo(a), "a/d b fail test #1 parent");
            Assert.That(c.Parent, Is.EqualTo(b), "a/d c fail test #1 parent");
            Assert.That(d.Parent, Is.EqualTo(a), "a/d d fail test #1 parent");
            Assert.That(e.Parent, Is.EqualTo(d), "a/d e fail test #1 parent");
            Assert.That(f.Parent, Is.EqualTo(e), "a/d f fail test #1 parent");

            Assert.That(a.FullPath, Is.EqualTo("a"), "a/d a fail test #1 full path");
            Assert.That(b.FullPath, Is.EqualTo("a/b"), "a/d b fail test #1 full path");
            Assert.That(c.FullPath, Is.EqualTo("a/b/c"), "a/d c fail test #1 full path");
            Assert.That(d.FullPath, Is.EqualTo("a/d"), "a/d d fail test #1 full path");
            Assert.That(e.FullPath, Is.EqualTo("a/d/e"), "a/d e fail test #1 full path");
            Assert.That(f.FullPath, Is.EqualTo("a/d/e/f"), "a/d f fail test #1 full path");

            // A node made its own parent is the smallest possible loop. The same no-change result
            // is expected as for the f case above.
            a.Parent = a;
            Assert.That(a.Parent, Is.EqualTo(null), "a/d a fail test #2 parent");
            Assert.That(b.Parent, Is.EqualTo(a), "a/d b fail test #2 parent");
            Assert.That(c.Parent, Is.EqualTo(b), "a/d c fail test #2 parent");
            Assert.That(d.Parent, Is.EqualTo(a), "a/d d fail test #2 parent");
            Assert.That(e.Parent, Is.EqualTo(d), "a/d e fail test #2 parent");
            Assert.That(f.Parent, Is.EqualTo(e), "a/d f fail test #2 parent");

            Assert.That(a.FullPath, Is.EqualTo("a"), "a/d a fail test #2 full path");
            Assert.That(b.FullPath, Is.EqualTo("a/b"), "a/d b fail test #2 full path");
            Assert.That(c.FullPath, Is.EqualTo("a/b/c"), "a/d c fail test #2 full path");
            Assert.That(d.FullPath, Is.EqualTo("a/d"), "a/d d fail test #2 full path");
            Assert.That(e.FullPath, Is.EqualTo("a/d/e"), "a/d e fail test #2 full path");
            Assert.That(f.FullPath, Is.EqualTo("a/d/e/f"), "a/d f fail test #2 full path");
        }
        
        /// <summary>
        /// Each node is reached by reference, so the asserts below compare found objects, not
        /// names. The patterns fix the rules FindChildren is expected to follow, and the non-match
        /// block shows what must come back empty.
        /// </summary>
        [QnDTest]
        public void TestChildSearches()
        {
            // create a structure of content nodes:
            //
            // a
            //  b1
            //  |- c1
            //     |- d1
            //  |- c2
            //  b2
            // 
            
            Func<string, SceneContent, SceneContent> createSolo = (cb_name, cb_parent) =>
            {
                // Same builder as in TestChildParenting. This tree is new, so the reparenting done
                // in that test can't leak in here.
                SceneContent child = new SceneContent_GameObject(null, true);
                child.SetName(cb_name);
                if (cb_parent != null)
                {
                    cb_parent.AddChild(child);
                }
                return child;
            };
            SceneContent a = createSolo("a", null);
            SceneContent b1 = createSolo("b1", a);
            SceneContent b2 = createSolo("b2", a);
            SceneContent c1 = createSolo("c1", b1);
            SceneContent c2 = createSolo("c2", b1);
            SceneContent d1 = createSolo("d1", c1);

            Assert.That(a.Name, Is.EqualTo("a"), "content name");
            Assert.That(b1.Name, Is.EqualTo("b1"), "content name");
            Assert.That(b2.Name, Is.EqualTo("b2"), "content name");
            Assert.That(c1.Name, Is.EqualTo("c1"), "content name");
            Assert.That(c2.Name, Is.EqualTo("c2"), "content name");
            Assert.That(d1.Name, Is.EqualTo("d1"), "content name");
            
            // Direct Children only: a lists b1 and b2, but not c1, c2 or d1. The leaves b2, c2 and
            // d1 must have an empty (non-null) child list, because CompareChildren reads its
            // length.
            AssertChildren(a, "Initial child search 'a' ", b1, b2);
            AssertChildren(b1, "Initial child search 'b1' ", c1, c2);
            AssertChildren(b2, "Initial child search 'b2' ");
            AssertChildren(c1, "Initial child search 'c1' ", d1);
            AssertChildren(c2, "Initial child search 'c2' ");
            AssertChildren(d1, "Initial child search 'd1' ");

            // basic invariant childrensearch
            AssertChildrenSearch(a, "b1", "a child search", b1);
            AssertChildrenSearch(a, "b2", "a child search", b2);
            // Each '/' segment steps down one level from the node searched on. "b1/c1" from a goes
            // a, then b1, then c1, and returns only the last node.
            AssertChildrenSearch(a, "b1/c1", "a child search", c1);
            AssertChildrenSearch(a, "b1/c2", "a child search", c2);
            AssertChildrenSearch(b1, "c1", "b1 child search", c1);
            AssertChildrenSearch(b1, "c2", "b1 child search", c2);
            AssertChildrenSearch(b1, "c1/d1", "b1 child search", d1);
            AssertChildrenSearch(c1, "d1", "b1 child search", d1);
            
            // search with '*' wildcard
            AssertChildrenSearch(a, "*", "a child search", b1, b2);
            AssertChildrenSearch(b1, "*", "b1 child search", c1, c2);
            AssertChildrenSearch(c1, "*", "c1 child search", d1);
            AssertChildrenSearch(a, "*/c1", "a child search", c1);
            AssertChildrenSearch(a, "*/c2", "a child search", c2);
            AssertChildrenSearch(a, "*/c1/d1", "a child search", d1);
            AssertChildrenSearch(b1, "*/d1", "b1 child search", d1);
            // Gives nothing: '*' covers exactly one level (b1, b2), and d1 is not a direct child
            // of either, since it sits under c1.
            AssertChildrenSearch(a, "*/d1", "a child search");
            // Two '*' segments reach exactly the grandchildren, c1 and c2. They don't reach d1,
            // which is one level deeper.
            AssertChildrenSearch(a, "*/*", "a child search", c1, c2);
            AssertChildrenSearch(a, "*/*/d1", "a child search", d1);
            AssertChildrenSearch(a, "*/c1/*", "a child search", d1);
            AssertChildrenSearch(a, "b1/*", "a child search", c1, c2);
            AssertChildrenSearch(a, "b1/*/*", "a child search", d1);
            AssertChildrenSearch(b1, "*/*", "b1 child search", d1);
            // A '*' glued to the end of a name matches the named node itself plus its direct
            // children. So "b1*" gives b1, c1 and c2 but not the grandchild d1.
            AssertChildrenSearch(a, "b1*", "a child search", b1, c1, c2);
            AssertChildrenSearch(a, "b1/c1*", "a child search", c1, d1);
            AssertChildrenSearch(a, "b1/c1/d1*", "a child search", d1);
            // search with 2 '*' wildcards
            AssertChildrenSearch(a, "**", "a child search", b1, b2, c1, c2, d1);
            // A lone '**' returns every descendant at any depth but never the node searched on.
            // From b1 that is c1, c2 and d1.
            AssertChildrenSearch(b1, "**", "b1 child search", c1, c2, d1);
            AssertChildrenSearch(c1, "**", "c1 child search", d1);
            AssertChildrenSearch(a, "**", "a child search", b1, b2, c1, c2, d1);
            AssertChildrenSearch(b1, "**", "b1 child search", c1, c2, d1);
            AssertChildrenSearch(c1, "**", "c1 child search", d1);
            AssertChildrenSearch(a, "**/d1", "a child search", d1);
            AssertChildrenSearch(b1, "**/d1", "b1 child search", d1);
            // c1 to d1 is a single level, and this still matches. So '**' must also match zero
            // extra levels before the next named segment.
            AssertChildrenSearch(c1, "**/d1", "c1 child search", d1);
            // A leading '**' finds c1 at any depth, and the trailing '*' then takes c1's direct
            // children, which leaves only d1.
            AssertChildrenSearch(a, "**/c1/*", "a child search", d1);
            AssertChildrenSearch(a, "**/c1/**", "a child search", d1); // ** to be treated as *
            AssertChildrenSearch(a, "**/c1/d1", "a child search", d1);
            AssertChildrenSearch(a, "b1/**/d1", "a child search", d1);
            AssertChildrenSearch(a, "b1/**", "a child search", c1, c2, d1);
            AssertChildrenSearch(a, "**/c1", "a child search", c1);
            // Glued '**' widens the glued '*' case to all depths: b1 plus every descendant.
            // Compare the b1, c1, c2 result for "b1*".
            AssertChildrenSearch(a, "b1**", "a child search", b1, c1, c2, d1);
            AssertChildrenSearch(a, "b1/c1**", "a child search", c1, d1);
            AssertChildrenSearch(a, "b1/c1/d1**", "a child search", d1);
            // d1 is a leaf, so any segment after it, '*' or '**', must give an empty result.
            AssertChildrenSearch(a, "**/d1/*", "a child search");
            AssertChildrenSearch(a, "**/d1/**", "a child search");

            // other 'non-matches'
            AssertChildrenSearch(a, "a", "a child search");
            // A bare name matches only direct children, so a grandchild such as c1 is not found
            // from a without a wildcard. The name of the node searched on is never matched ("a"
            // from a, "a/b1" from a).
            AssertChildrenSearch(a, "c1", "a child search");
            AssertChildrenSearch(a, "c2", "a child search");
            AssertChildrenSearch(a, "d1", "a child search");
            AssertChildrenSearch(a, "a/b1", "a child search");
            AssertChildrenSearch(a, "a/b2", "a child search");
            AssertChildrenSearch(a, "a/c1", "a child search");
            AssertChildrenSearch(a, "a/c2", "a child search");
            AssertChildrenSearch(a, "a/d1", "a child search");
            AssertChildrenSearch(a, "b1/b1", "a child search");
            AssertChildrenSearch(a, "b1/b2", "a child search");
            AssertChildrenSearch(a, "b1/d1", "a child search");
            AssertChildrenSearch(a, "b2/b1", "a child search");
            AssertChildrenSearch(a, "b2/b2", "a child search");
            AssertChildrenSearch(a, "b2/c1", "a child search");
            AssertChildrenSearch(a, "b2/c2", "a child search");
            AssertChildrenSearch(a, "b2/d1", "a child search");
            AssertChildrenSearch(a, "c1/b1", "a child search");
            AssertChildrenSearch(a, "c1/b2", "a child search");
            AssertChildrenSearch(a, "c1/c1", "a child search");
            AssertChildrenSearch(a, "c1/c2", "a child search");
            AssertChildrenSearch(a, "c1/d1", "a child search");
            AssertChildrenSearch(a, "c2/b1", "a child search");
            AssertChildrenSearch(a, "c2/b2", "a child search");
            AssertChildrenSearch(a, "c2/c1", "a child search");
            AssertChildrenSearch(a, "c2/c2", "a child search");
            AssertChildrenSearch(a, "c2/d1", "a child search");
            AssertChildrenSearch(a, "d1/b1", "a child search");
            AssertChildrenSearch(a, "d1/b2", "a child search");
            AssertChildrenSearch(a, "d1/c1", "a child search");
            AssertChildrenSearch(a, "d1/c2", "a child search");
            AssertChildrenSearch(a, "d1/d1", "a child search");
            // The same rules hold from b1. For example "b1/c1" fails because the search starts at
            // b1's children, and b1 has no child named b1.
            AssertChildrenSearch(b1, "a", "b1 child search");
            AssertChildrenSearch(b1, "b1", "b1 child search");
            AssertChildrenSearch(b1, "b2", "b1 child search");
            AssertChildrenSearch(b1, "d1", "b1 child search");
            AssertChildrenSearch(b1, "a/b1", "b1 child search");
            AssertChildrenSearch(b1, "a/b2", "b1 child search");
            AssertChildrenSearch(b1, "a/c1", "b1 child search");
            AssertChildrenSearch(b1, "a/c2", "b1 child search");
            AssertChildrenSearch(b1, "a/d1", "b1 child search");
            AssertChildrenSearch(b1, "b1/b1", "b1 child search");
            AssertChildrenSearch(b1, "b1/b2", "b1 child search");
            // c1 exists, but it is reached only as "c1", not "b1/c1", since the search does not
            // match the starting node's own name.
            AssertChildrenSearch(b1, "b1/c1", "b1 child search");
            AssertChildrenSearch(b1, "b1/c2", "b1 child search");
            AssertChildrenSearch(b1, "b1/d1", "b1 child search");
            AssertChildrenSearch(b1, "b2/b1", "b1 child search");
            AssertChildrenSearch(b1, "b2/b2", "b1 child search");
            AssertChildrenSearch(b1, "b2/c1", "b1 child search");
            AssertChildrenSearch(b1, "b2/c2", "b1 child search");
            AssertChildrenSearch(b1, "b2/d1", "b1 child search");
            AssertChildrenSearch(b1, "c1/b1", "b1 child search");
            AssertChildrenSearch(b1, "c1/b2", "b1 child search");
            AssertChildrenSearch(b1, "c1/c1", "b1 child search");
            AssertChildrenSearch(b1, "c1/c2", "b1 child search");
            AssertChildrenSearch(b1, "c2/b1", "b1 child search");
            AssertChildrenSearch(b1, "c2/b2", "b1 child search");
            AssertChildrenSearch(b1, "c2/c1", "b1 child search");
            AssertChildrenSearch(b1, "c2/c2", "b1 child search");
            AssertChildrenSearch(b1, "c2/d1", "b1 child search");
            AssertChildrenSearch(b1, "d1/b1", "b1 child search");
            AssertChildrenSearch(b1, "d1/b2", "b1 child search");
            AssertChildrenSearch(b1, "d1/c1", "b1 child search");
            AssertChildrenSearch(b1, "d1/c2", "b1 child search");
            AssertChildrenSearch(b1, "d1/d1", "b1 child search");
        }

        /// <summary>
        /// Checks the direct Children of a node against the expected nodes, with the caller's
        /// prefix in every message. Children is passed on as it is, with no null-to-empty step,
        /// unlike the search helper.
        /// </summary>
        private void AssertChildren(ISceneContent inContent, string msgPrefix, params ISceneContent[] expectedChildren)
        {
            Assert.NotNull(inContent, "AssertChildren: {0}parent should not be null", msgPrefix);
            CompareChildren(inContent.Children, expectedChildren, String.Format("AssertChildren: {0}", msgPrefix));
        }

        /// <summary>
        /// The search string goes into the message prefix, so a failure names the exact pattern.
        /// Calling with no expected nodes means "must find nothing".
        /// </summary>
        private void AssertChildrenSearch(ISceneContent inContent, string searchStr, string msgPrefix, params ISceneContent[] expectedChildren)
        {
            msgPrefix = String.Format("AssertChildrenSearch: {0} searchStr: '{1}' ", msgPrefix, searchStr);
            Assert.NotNull(inContent, "{0}parent should not be null", msgPrefix);
            ISceneContent[] fndChildren = inContent.FindChildren(searchStr);
            // A null result becomes an empty array, so FindChildren can report no match either as
            // null or as an empty array and both pass.
            if (fndChildren == null)
            {
                // treat null as empty array
                fndChildren = new ISceneContent[0];
            }
            CompareChildren(fndChildren, expectedChildren, msgPrefix);
        }

        // expectedChildren can be null, which is treated as empty array
        private void CompareChildren(ISceneContent[] fndChildren, ISceneContent[] expectedChildren, string msgPrefix)
        {
            // A null expected set becomes empty, so a call with no expected nodes checks for an
            // empty result.
            if (expectedChildren == null)
            {
                expectedChildren = new ISceneContent[0];
            }
            string msgLine2 = string.Empty;
            // Names on both lines are sorted, so a failure shows the found and expected sets in
            // the same order no matter how FindChildren ordered them.
            msgLine2 += "\nFound:\t['" + string.Join("','", fndChildren.Select(c => c.Name).OrderBy(c => c).ToArray()) + "']";
            msgLine2 += "\nExpected:\t['" + string.Join("','", expectedChildren.Select(c => c.Name).OrderBy(c => c).ToArray()) + "']"; 
            msgLine2 += "\n";

            Assert.NotNull(fndChildren, "{0}fndChildren{1}", msgPrefix, msgLine2);
            // The counts must match first. With the membership loop below, each found node must
            // then be one of the expected nodes, so the check ignores order.
            Assert.That(fndChildren.Length, Is.EqualTo(expectedChildren.Length), "{0}fndChildren.Length{1}", msgPrefix, msgLine2);
            for (int i = 0; i < fndChildren.Length; ++i)
            {
                Assert.NotNull(fndChildren[i], "{0}find null child{1}", msgPrefix, msgLine2);
                bool fndInEx = false;
                for (int j = 0; j < expectedChildren.Length; ++j)
                {
                    // == on interface-typed values compares references. A different node that
                    // happens to have the same name does not count as a match.
                    if (expectedChildren[j] == fndChildren[i])
                    {
                        fndInEx = true;
                        break;
                    }
                }
                // The failure message prints the unmatched found node through its ToString,
                // followed by the sorted Found and Expected names.
                Assert.True(fndInEx, "{0}find child: {1}{2}", msgPrefix, fndChildren[i], msgLine2);
            }
        }

    }
}
