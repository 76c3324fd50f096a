/*
 * Checks how MajMinBuildInfo compares and parses, using three test methods that pass rows of data
 * to a few private helpers. The two comparison tests build a fixed set of reference instances.
 * Each labelled input is then run through AssertComparisons (strict Compare) or
 * AssertLooseComparisons (LooseCompare), naming the operators expected to hold.
 * PerformAssertComparisons asserts that those operators are true and that every other
 * ComparisonOperator value is false, with GetEnumValues supplying that complement. The parse test
 * sends strings through PerformAssertParse to TryParse and checks the success flag, then
 * MajorNumber and MinorNumber. InitTester and WindUpTester only call hooks with empty bodies, and
 * the class has no fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using eldalio.Tests;
using NUnit.Framework;

namespace Zenvoro.Content
{
	/// <summary>
	/// The class has no fields. Each test method creates every MajMinBuildInfo it uses as a local
	/// and hands it to the private helpers, so nothing carries over from one test method to the
	/// next. The helpers come in layers: thin wrappers fill in fixed arguments for each scenario,
	/// and one Perform method per kind of check does the asserting. As a result the comparison and
	/// parse rules read as rows of expected results rather than repeated assertion code.
	/// </summary>
	[QnDTestFixture]
	public class MajMinBuildInfoTests
	{
		#region constructors ======================================================================
		/// <summary>
		/// Nothing happens at construction. All preparation goes through InitTester, so any setup a
		/// test needs belongs there rather than here.
		/// </summary>
		public MajMinBuildInfoTests()
		{

		}
		#endregion constructors

		/// <summary>
		/// Calls RegisterListeners before RemoveData. Both have empty bodies, so this order only
		/// matters once one of them does real work. WindUpTester calls the same RemoveData, so the
		/// data hook runs from both methods.
		/// </summary>
		[QnDSetup]
		public void InitTester()
		{
			RegisterListeners();
			RemoveData();
		}

		/// <summary>
		/// Counterpart of InitTester. UnregisterListeners pairs with RegisterListeners, then
		/// RemoveData runs a second time. All three hooks have empty bodies, so as written this
		/// method has no observable effect.
		/// </summary>
		[QnDTearDown]
		public void WindUpTester()
		{
			UnregisterListeners();
			RemoveData();
		}

		/// <summary>
		/// Checks the strict MajMinBuildInfo.Compare over a grid. Each labelled input is the left
		/// operand against null and against the ten references, and every ComparisonOperator not
		/// listed must come out false. The rows encode one ordering. The first value decides first.
		/// When first values tie, an instance built from one argument sorts below any instance
		/// built with a second argument, so (3) &lt; (3, 0) &lt; (3, 5). Two separately built
		/// instances with the same arguments compare equal.
		/// </summary>
		[QnDTest]
        public void MajMinBuildInfo_ComparisonTests()
		{
			// Reassigned at the head of each block and forwarded as the message prefix, so a
			// failed assertion names the block it came from.
			string testLabel = string.Empty;

			// Stays null for the whole method. It serves as the left operand in the null block and
			// as the right operand once in every other block, so null handling is checked in both
			// directions.
			MajMinBuildInfo NullVal = null;
			// These ten references form the right-hand column of every block. For first values 3,
			// 4 and 5 there is a one-argument form and two-argument forms, and the second value of
			// 0 is included so that "absent" and "zero" can be told apart in the results.
			MajMinBuildInfo Vers3V0 = new MajMinBuildInfo(3);
			MajMinBuildInfo Vers3V0B0 = new MajMinBuildInfo(3, 0);
			MajMinBuildInfo Vers3V0B5 = new MajMinBuildInfo(3, 5);
			MajMinBuildInfo Vers4V0 = new MajMinBuildInfo(4);
			MajMinBuildInfo Vers4V0B0 = new MajMinBuildInfo(4, 0);
			MajMinBuildInfo Vers4V0B3 = new MajMinBuildInfo(4, 3);
			MajMinBuildInfo Vers4V0B6 = new MajMinBuildInfo(4, 6);
			MajMinBuildInfo Vers5V0 = new MajMinBuildInfo(5);
			MajMinBuildInfo Vers5V0B0 = new MajMinBuildInfo(5, 0);
			MajMinBuildInfo Vers5V0B5 = new MajMinBuildInfo(5, 5);

			// Null against the same null counts as EqualTo and nothing else. Because every
			// unlisted operator must be false, NotEqualTo fails here, and so do LessThanOrEqualTo
			// and GreaterThanOrEqualTo. Two equal non-null values behave differently: they pass
			// both of those as well.
			testLabel = "Test NULL";
			NullVal = null;
			AssertComparisons(testLabel, NullVal, NullVal, ComparisonOperator.EqualTo);
			// Null against any instance passes only NotEqualTo. LessThan, GreaterThan and both "or
			// equal" forms are all required to be false, so null is placed neither below nor above
			// a real value.
			AssertComparisons(testLabel, NullVal, Vers3V0, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers3V0B0, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers3V0B5, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers4V0, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers4V0B0, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers4V0B3, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers4V0B6, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers5V0, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers5V0B0, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, NullVal, Vers5V0B5, ComparisonOperator.NotEqualTo);

			// A first value of 1 is below every reference whatever that reference's second value
			// is. Each row expects NotEqualTo, LessThan and LessThanOrEqualTo, which leaves
			// EqualTo, GreaterThan and GreaterThanOrEqualTo required to fail.
			testLabel = "Test 1";
			MajMinBuildInfo Vers1 = new MajMinBuildInfo(1);
			// Instance against null mirrors the null block with the operands swapped: NotEqualTo
			// alone passes. The same row opens every later block in both grids.
			AssertComparisons(testLabel, Vers1, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers1, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// Giving the input a second value does not lift (1, 3) above any reference. Comparing
			// (1, 3) with (3) compares 1 with 3 and is settled there; the 3 in the second position
			// is never weighed against anything.
			testLabel = "Test 1_3";
			MajMinBuildInfo Vers1B3 = new MajMinBuildInfo(1, 3);
			AssertComparisons(testLabel, Vers1B3, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B3, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (1, 9) still sits below the bare (3). A large second value never outweighs a smaller
			// first value, because the second values are only reached when the first values tie.
			testLabel = "Test 1_9";
			MajMinBuildInfo Vers1B9 = new MajMinBuildInfo(1, 9);
			AssertComparisons(testLabel, Vers1B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers1B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// A fresh (3) is built rather than reusing Vers3V0, so the EqualTo row below compares
			// two distinct objects. The remaining rows show where a missing second value places an
			// instance among references that share its first value.
			testLabel = "Test 3";
			MajMinBuildInfo Input3V0 = new MajMinBuildInfo(3);
			AssertComparisons(testLabel, Input3V0, NullVal, ComparisonOperator.NotEqualTo);
			// Input3V0 and Vers3V0 are separate objects built with the same argument, so passing
			// EqualTo here depends on Compare looking at values and not at object identity.
			AssertComparisons(testLabel, Input3V0, Vers3V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			// (3) against (3, 0): the first values tie at 3 and only the input lacks a second
			// value, so it is LessThan even though the other side's second value is 0.
			AssertComparisons(testLabel, Input3V0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (3, 0) is GreaterThan (3), the mirror of the previous block, and LessThan (3, 5).
			// Absent ranks below 0, and second values that are both present then compare
			// numerically, 0 < 5.
			testLabel = "Test 3_0";
			MajMinBuildInfo Input3V0B0 = new MajMinBuildInfo(3, 0);
			AssertComparisons(testLabel, Input3V0B0, NullVal, ComparisonOperator.NotEqualTo);
			// This row reverses the operands of the (3) against (3, 0) row above and flips
			// LessThan to GreaterThan. The two directions therefore agree, and neither side is
			// ever both below and above the other.
			AssertComparisons(testLabel, Input3V0B0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers3V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (3, 5) is above both (3) and (3, 0) and equals only the separately built (3, 5).
			// Every reference with first value 4 or 5 is above it, whatever that reference's own
			// second value.
			testLabel = "Test 3_5";
			MajMinBuildInfo Input3V0B5 = new MajMinBuildInfo(3, 5);
			AssertComparisons(testLabel, Input3V0B5, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers3V0B5, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input3V0B5, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (3, 9) is built here only. It exceeds every reference with first value 3, including
			// (3, 5), yet stays below the bare (4), because 3 < 4 settles the row before 9 is
			// looked at.
			testLabel = "Test 3_9";
			MajMinBuildInfo Vers3V0B9 = new MajMinBuildInfo(3, 9);
			AssertComparisons(testLabel, Vers3V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers3V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4) is above every first-value-3 reference, equal only to its twin, and below (4,
			// 0), (4, 3) and (4, 6). This repeats the "absent below zero" rule one first value
			// higher.
			testLabel = "Test 4";
			MajMinBuildInfo Input4V0 = new MajMinBuildInfo(4);
			AssertComparisons(testLabel, Input4V0, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			// (4) against (3, 5): 4 > 3 decides it. The reference's second value 5 is never set
			// against the input's missing one, so a missing second value only costs anything when
			// the first values tie.
			AssertComparisons(testLabel, Input4V0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers4V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 0) sits above (4) and below (4, 3). On its EqualTo row both LessThanOrEqualTo
			// and GreaterThanOrEqualTo must hold, while LessThan, GreaterThan and NotEqualTo must
			// not.
			testLabel = "Test 4_0";
			MajMinBuildInfo Input4V0B0 = new MajMinBuildInfo(4, 0);
			AssertComparisons(testLabel, Input4V0B0, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers4V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 3) lies strictly between (4, 0) and (4, 6), so it has references sharing its
			// first value on both sides, each carrying a second value that is compared
			// numerically.
			testLabel = "Test 4_3";
			MajMinBuildInfo Input4V0B3 = new MajMinBuildInfo(4, 3);
			AssertComparisons(testLabel, Input4V0B3, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers4V0B3, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B3, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 6) is the largest reference with first value 4. It is therefore GreaterThan
			// every other first-value-4 entry, yet still below the bare (5).
			testLabel = "Test 4_6";
			MajMinBuildInfo Input4V0B6 = new MajMinBuildInfo(4, 6);
			AssertComparisons(testLabel, Input4V0B6, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers4V0B6, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input4V0B6, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 9) matches no reference and is above all first-value-4 entries. Even with a
			// second value past every reference, it still loses to the three first-value-5
			// references, including the bare (5).
			testLabel = "Test 4_9";
			MajMinBuildInfo Vers4V0B9 = new MajMinBuildInfo(4, 9);
			AssertComparisons(testLabel, Vers4V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Vers4V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (5) beats every reference with first value 3 or 4, even those with second values,
			// and lies below (5, 0) and (5, 5) by the absent-below-present rule.
			testLabel = "Test 5";
			MajMinBuildInfo Input5V0 = new MajMinBuildInfo(5);
			AssertComparisons(testLabel, Input5V0, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers5V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (5, 0) equals its twin, is above (5) because it has a second value, and is below (5,
			// 5) since 0 < 5.
			testLabel = "Test 5_0";
			MajMinBuildInfo Input5V0B0 = new MajMinBuildInfo(5, 0);
			AssertComparisons(testLabel, Input5V0B0, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers5V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (5, 5) equals the largest reference, so it is GreaterThan the other nine and EqualTo
			// only its own twin.
			testLabel = "Test 5_5";
			MajMinBuildInfo Input5V0B5 = new MajMinBuildInfo(5, 5);
			AssertComparisons(testLabel, Input5V0B5, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Input5V0B5, Vers5V0B5, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);

			// (5, 9) is above all ten references. With nothing left above it, every non-null row
			// expects NotEqualTo, GreaterThan and GreaterThanOrEqualTo.
			testLabel = "Test 5_9";
			MajMinBuildInfo Vers5V0B9 = new MajMinBuildInfo(5, 9);
			AssertComparisons(testLabel, Vers5V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers5V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			// (7) with no second value is still above (5, 5). The missing second value only
			// matters against an instance with the same first value, and none of the references
			// has first value 7.
			testLabel = "Test 7";
			MajMinBuildInfo Vers7V0 = new MajMinBuildInfo(7);
			AssertComparisons(testLabel, Vers7V0, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			// This block and the two after it vary only the second value of a first-value-7 input
			// (0, 5, 9). Every row stays GreaterThan, so once the first values differ the second
			// value has no say in either operand.
			testLabel = "Test 7_0";
			MajMinBuildInfo Vers7V0B0 = new MajMinBuildInfo(7, 0);
			AssertComparisons(testLabel, Vers7V0B0, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			testLabel = "Test 7_5";
			MajMinBuildInfo Vers7V0B5 = new MajMinBuildInfo(7, 5);
			AssertComparisons(testLabel, Vers7V0B5, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B5, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			// Last strict block. (7, 9) against (5, 5) has both numbers larger and gives the same
			// row as (7) against (5, 5), which closes the grid on the case where nothing ties.
			testLabel = "Test 7_9";
			MajMinBuildInfo Vers7V0B9 = new MajMinBuildInfo(7, 9);
			AssertComparisons(testLabel, Vers7V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertComparisons(testLabel, Vers7V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
		}
		/// <summary>
		/// Runs the same inputs against the same references, but through LooseCompare. The results
		/// differ from the strict grid only when the first values tie and exactly one side has no
		/// second value: those pairs are EqualTo, so (3) matches (3), (3, 0) and (3, 5). When both
		/// sides carry a second value, or the first values differ, each loose row matches its
		/// strict counterpart.
		/// </summary>
		[QnDTest]
		public void MajMinBuildInfo_LooseComparisonTests()
		{
			string testLabel = string.Empty;

			// The same reference set as the strict test, built again locally so the two test
			// methods share no objects.
			MajMinBuildInfo NullVal = null;
			MajMinBuildInfo Vers3V0 = new MajMinBuildInfo(3);
			MajMinBuildInfo Vers3V0B0 = new MajMinBuildInfo(3, 0);
			MajMinBuildInfo Vers3V0B5 = new MajMinBuildInfo(3, 5);
			MajMinBuildInfo Vers4V0 = new MajMinBuildInfo(4);
			MajMinBuildInfo Vers4V0B0 = new MajMinBuildInfo(4, 0);
			MajMinBuildInfo Vers4V0B3 = new MajMinBuildInfo(4, 3);
			MajMinBuildInfo Vers4V0B6 = new MajMinBuildInfo(4, 6);
			MajMinBuildInfo Vers5V0 = new MajMinBuildInfo(5);
			MajMinBuildInfo Vers5V0B0 = new MajMinBuildInfo(5, 0);
			MajMinBuildInfo Vers5V0B5 = new MajMinBuildInfo(5, 5);

			// Null handling matches the strict grid. Null equals null only through EqualTo (not
			// through either "or equal" operator), and null against an instance passes NotEqualTo
			// alone.
			testLabel = "Test NULL";
			NullVal = null;
			AssertLooseComparisons(testLabel, NullVal, NullVal, ComparisonOperator.EqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers3V0, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers3V0B0, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers3V0B5, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers4V0, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers4V0B0, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers4V0B3, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers4V0B6, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers5V0, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers5V0B0, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, NullVal, Vers5V0B5, ComparisonOperator.NotEqualTo);

			// With the first values differing, the loose rows equal the strict ones: 1 is below 3,
			// 4 and 5 whatever second values are present on either side.
			testLabel = "Test 1";
			MajMinBuildInfo Vers1 = new MajMinBuildInfo(1);
			AssertLooseComparisons(testLabel, Vers1, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// A second value on the input cannot create a loose match here. The
			// missing-second-value match only applies inside a shared first value, and 1 is not
			// shared with any reference.
			testLabel = "Test 1_3";
			MajMinBuildInfo Vers1B3 = new MajMinBuildInfo(1, 3);
			AssertLooseComparisons(testLabel, Vers1B3, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B3, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			testLabel = "Test 1_9";
			MajMinBuildInfo Vers1B9 = new MajMinBuildInfo(1, 9);
			AssertLooseComparisons(testLabel, Vers1B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers1B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// Here the two grids part ways. (3) is EqualTo (3, 0) and (3, 5), where the strict
			// grid had LessThan. Because EqualTo passes, LessThanOrEqualTo and
			// GreaterThanOrEqualTo pass too, and LessThan and GreaterThan must be false.
			testLabel = "Test 3";
			MajMinBuildInfo Input3V0 = new MajMinBuildInfo(3);
			AssertLooseComparisons(testLabel, Input3V0, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers3V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			// (3) against (3, 0) is EqualTo under LooseCompare but LessThan under Compare. It is
			// the first row where the two functions disagree on the same pair.
			AssertLooseComparisons(testLabel, Input3V0, Vers3V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers3V0B5, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (3, 0) equals (3) loosely but is still below (3, 5), since both of those carry
			// second values and 0 < 5. With the previous block this makes loose equality
			// non-transitive: (3, 0) == (3) and (3) == (3, 5), yet (3, 0) < (3, 5).
			testLabel = "Test 3_0";
			MajMinBuildInfo Input3V0B0 = new MajMinBuildInfo(3, 0);
			AssertLooseComparisons(testLabel, Input3V0B0, NullVal, ComparisonOperator.NotEqualTo);
			// (3, 0) against (3) is EqualTo. The missing second value therefore matches whether it
			// sits on the right-hand operand, as here, or on the left, as in the previous block.
			AssertLooseComparisons(testLabel, Input3V0B0, Vers3V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers3V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			// (3, 0) against (3, 5) stays LessThan. When both second values are present,
			// LooseCompare orders them exactly as Compare does.
			AssertLooseComparisons(testLabel, Input3V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (3, 5) against (3) is EqualTo from this side too. Against (3, 0) it is GreaterThan,
			// unchanged from the strict grid because both sides have a second value.
			testLabel = "Test 3_5";
			MajMinBuildInfo Input3V0B5 = new MajMinBuildInfo(3, 5);
			AssertLooseComparisons(testLabel, Input3V0B5, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers3V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers3V0B5, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input3V0B5, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (3, 9) equals the bare (3) yet is above (3, 0) and (3, 5) and below (4). The loose
			// match never bridges different first values, so 3 against 4 is still LessThan.
			testLabel = "Test 3_9";
			MajMinBuildInfo Vers3V0B9 = new MajMinBuildInfo(3, 9);
			AssertLooseComparisons(testLabel, Vers3V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers3V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers3V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4) matches all four first-value-4 references as EqualTo, and keeps the strict
			// ordering against first values 3 and 5.
			testLabel = "Test 4";
			MajMinBuildInfo Input4V0 = new MajMinBuildInfo(4);
			AssertLooseComparisons(testLabel, Input4V0, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers4V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers4V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers4V0B3, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			// (4) against (4, 6) is EqualTo. The size of the second value plays no part once one
			// side lacks it, so 6 is treated the same as the 0 and 3 in the rows above.
			AssertLooseComparisons(testLabel, Input4V0, Vers4V0B6, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 0) is equal to (4) and (4, 0) and LessThan (4, 3) and (4, 6). A present 0 takes
			// part in a loose match only when the other side has no second value.
			testLabel = "Test 4_0";
			MajMinBuildInfo Input4V0B0 = new MajMinBuildInfo(4, 0);
			AssertLooseComparisons(testLabel, Input4V0B0, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers4V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers4V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 3) is equal to the bare (4), but against (4, 0) and (4, 6) it is ordered by
			// second value exactly as in the strict grid.
			testLabel = "Test 4_3";
			MajMinBuildInfo Input4V0B3 = new MajMinBuildInfo(4, 3);
			AssertLooseComparisons(testLabel, Input4V0B3, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers4V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			// (4, 3) against (4, 0) is GreaterThan because both second values are present and 3 >
			// 0. Being loosely equal to (4) does not make it equal to (4, 0).
			AssertLooseComparisons(testLabel, Input4V0B3, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers4V0B3, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B3, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 6) equals (4) and sits above (4, 0) and (4, 3), the top of the first-value-4
			// group.
			testLabel = "Test 4_6";
			MajMinBuildInfo Input4V0B6 = new MajMinBuildInfo(4, 6);
			AssertLooseComparisons(testLabel, Input4V0B6, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers4V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers4V0B6, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input4V0B6, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (4, 9) is above every first-value-4 reference that has a second value, yet still
			// EqualTo the bare (4).
			testLabel = "Test 4_9";
			MajMinBuildInfo Vers4V0B9 = new MajMinBuildInfo(4, 9);
			AssertLooseComparisons(testLabel, Vers4V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			// (4, 9) against (4) is EqualTo even though no reference has a second value of 9, so
			// the loose match holds for any second value, not only the ones the references use.
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers4V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers4V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (5) equals (5), (5, 0) and (5, 5). Against the first-value-4 entries that carry
			// second values it is still GreaterThan, since the first values differ.
			testLabel = "Test 5";
			MajMinBuildInfo Input5V0 = new MajMinBuildInfo(5);
			AssertLooseComparisons(testLabel, Input5V0, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers5V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers5V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0, Vers5V0B5, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);

			// (5, 0) is equal to (5) and to its twin, and below (5, 5) because 0 < 5 with both
			// second values present.
			testLabel = "Test 5_0";
			MajMinBuildInfo Input5V0B0 = new MajMinBuildInfo(5, 0);
			AssertLooseComparisons(testLabel, Input5V0B0, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers5V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers5V0B0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.LessThan, ComparisonOperator.LessThanOrEqualTo);

			// (5, 5) is equal to (5) and to its twin, and above (5, 0), the mirror of the previous
			// block's last row.
			testLabel = "Test 5_5";
			MajMinBuildInfo Input5V0B5 = new MajMinBuildInfo(5, 5);
			AssertLooseComparisons(testLabel, Input5V0B5, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers5V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Input5V0B5, Vers5V0B5, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);

			// (5, 9) equals (5) while being above (5, 0) and (5, 5), the same pattern as (3, 9)
			// and (4, 9) one first value higher.
			testLabel = "Test 5_9";
			MajMinBuildInfo Vers5V0B9 = new MajMinBuildInfo(5, 9);
			AssertLooseComparisons(testLabel, Vers5V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers5V0, ComparisonOperator.EqualTo, ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers5V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			// No reference has first value 7, so no loose equality can arise. Every row reads
			// GreaterThan exactly as in the strict grid, and a missing second value on (7) changes
			// nothing.
			testLabel = "Test 7";
			MajMinBuildInfo Vers7V0 = new MajMinBuildInfo(7);
			AssertLooseComparisons(testLabel, Vers7V0, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			// (7, 0), (7, 5) and (7, 9) give the same rows as (7). When no first value is shared,
			// changing the input's second value cannot affect any result.
			testLabel = "Test 7_0";
			MajMinBuildInfo Vers7V0B0 = new MajMinBuildInfo(7, 0);
			AssertLooseComparisons(testLabel, Vers7V0B0, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B0, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			testLabel = "Test 7_5";
			MajMinBuildInfo Vers7V0B5 = new MajMinBuildInfo(7, 5);
			AssertLooseComparisons(testLabel, Vers7V0B5, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B5, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);

			testLabel = "Test 7_9";
			MajMinBuildInfo Vers7V0B9 = new MajMinBuildInfo(7, 9);
			AssertLooseComparisons(testLabel, Vers7V0B9, NullVal, ComparisonOperator.NotEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers3V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers3V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers3V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers4V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers4V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers4V0B3, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers4V0B6, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers5V0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers5V0B0, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
			AssertLooseComparisons(testLabel, Vers7V0B9, Vers5V0B5, ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.GreaterThanOrEqualTo);
		}

		/// <summary>
		/// Sends strings to TryParse in three groups: basic inputs, accepted edge cases and
		/// rejected edge cases. It checks the success flag and, on success, MajorNumber and
		/// MinorNumber, where MinorNumber is null when no second number was read. The rows require
		/// digits at the very start, nothing but a dot or the end right after the first number, and
		/// no whitespace anywhere in the cases listed.
		/// </summary>
		[QnDTest]
		public void MajMinBuildInfo_ParseTests()
		{
			string testLabel = string.Empty;

			// Plain inputs: whole numbers with and without a dotted second part, including
			// multi-digit parts on both sides of the dot.
			testLabel = "Basic tests";
			// Null must make TryParse return false rather than throw, since the check asserts on
			// its return value. An exception would surface as a test error, not an assertion
			// failure.
			AssertParseFail(testLabel, null);
			AssertParseFail(testLabel, string.Empty);
			// A lone "4" succeeds with MinorNumber null, so a missing second part is reported as
			// absent, not as zero.
			AssertParseSuccess(testLabel, "4", 4, null);
			// "4.0" gives MinorNumber 0, distinct from the null produced by "4". Comparisons rely
			// on this same distinction, where absent and 0 rank differently.
			AssertParseSuccess(testLabel, "4.0", 4, 0);
			AssertParseSuccess(testLabel, "4.6", 4, 6);
			// "40" must read as 40, not 4, so the first number takes every leading digit before a
			// dot.
			AssertParseSuccess(testLabel, "40", 40, null);
			AssertParseSuccess(testLabel, "46", 46, null);
			AssertParseSuccess(testLabel, "40.35", 40, 35);
			// "46.987" gives 46 and 987. The second part also keeps all of its digits, with no cap
			// at one or two.
			AssertParseSuccess(testLabel, "46.987", 46, 987);

			// Accepted inputs with extra text after a valid start. Some pass with both numbers and
			// one passes with only the first.
			testLabel = "Pass edge cases";
			// "4.6.1" yields 4 and 6. A further dotted part after the second number is dropped,
			// not folded in or rejected.
			AssertParseSuccess(testLabel, "4.6.1", 4, 6);
			// "46.0f3" yields 46 and 0. Letters after the second number's digits end it, so the
			// trailing "3" after "f" is ignored and not read as part of MinorNumber.
			AssertParseSuccess(testLabel, "46.0f3", 46, 0);
			AssertParseSuccess(testLabel, "4.6.0p3", 4, 6);
			AssertParseSuccess(testLabel, "46.987.1.mtv", 46, 987);
			// "4.x" succeeds with MinorNumber null. A non-numeric part after the dot reads as "no
			// second number" rather than failing, unlike "4." below, which is rejected.
			AssertParseSuccess(testLabel, "4.x", 4, null);
			// "9.3s" yields 9 and 3: a letter straight after the second number is tolerated,
			// though a trailing space in "4.6 " is not.
			AssertParseSuccess(testLabel, "9.3s", 9, 3);

			// Rejected inputs, chosen to sit next to accepted ones: a bare trailing dot, letters
			// right after the first number, whitespace, signs and text without a leading digit.
			testLabel = "Fail edge cases";
			// "4." fails while "4.x" and "4" pass. A dot followed by nothing is treated
			// differently from a dot followed by letters or no dot at all.
			AssertParseFail(testLabel, "4.");
			// "4f" and "4f3" fail although "9.3s" passes. A letter directly after the first number
			// is rejected, even though one after the second number is accepted.
			AssertParseFail(testLabel, "4f");
			AssertParseFail(testLabel, "4f3");
			// Leading and trailing spaces are not trimmed: " 4" and "4 " both fail where "4"
			// passes. The length in the failure message shows the extra character.
			AssertParseFail(testLabel, " 4");
			AssertParseFail(testLabel, "4 ");
			AssertParseFail(testLabel, "4. 6");
			// "4.6 " fails while "9.3s" passes, so a trailing space after the second number is
			// rejected where a trailing letter is not.
			AssertParseFail(testLabel, "4.6 ");
			AssertParseFail(testLabel, " 4.6");
			AssertParseFail(testLabel, "4 6");
			// Explicit signs are rejected in both forms, so a number must begin with a digit.
			AssertParseFail(testLabel, "+4.6");
			AssertParseFail(testLabel, "-4.6");
			// Inputs with no digits at all must fail, whether a single letter or a longer word.
			AssertParseFail(testLabel, "a");
			AssertParseFail(testLabel, "choc");
		}

		/// <summary>
		/// Wrapper that always turns on the complement check, so listing operators here means
		/// "exactly these pass". Calling it with no operators would require every operator to fail.
		/// Each strict row in the test goes through this overload.
		/// </summary>
		private void AssertComparisons(string msgPrefix, MajMinBuildInfo input, MajMinBuildInfo against,
			params ComparisonOperator[] passOperators)
		{
			AssertComparisons(msgPrefix, input, against, true, passOperators);
		}


		/// <summary>
		/// Binds the strict MajMinBuildInfo.Compare as the function under test. With
		/// checkForFailOperators false, only the listed operators are asserted and the rest go
		/// unchecked.
		/// </summary>
		private void AssertComparisons(string msgPrefix, MajMinBuildInfo input, MajMinBuildInfo against,
			bool checkForFailOperators, params ComparisonOperator[] passOperators)
		{
			PerformAssertComparisons(msgPrefix, input, against, MajMinBuildInfo.Compare, checkForFailOperators, passOperators);
		}


		/// <summary>
		/// Same wrapper as the strict one, always enabling the complement check, but aimed at the
		/// loose comparison.
		/// </summary>
		private void AssertLooseComparisons(string msgPrefix, MajMinBuildInfo input, MajMinBuildInfo against,
			params ComparisonOperator[] passOperators)
		{
			AssertLooseComparisons(msgPrefix, input, against, true, passOperators);
		}


		/// <summary>
		/// Differs from the strict overload only in passing MajMinBuildInfo.LooseCompare. Both
		/// grids therefore share one assertion routine and can differ only in the function being
		/// tested.
		/// </summary>
		private void AssertLooseComparisons(string msgPrefix, MajMinBuildInfo input, MajMinBuildInfo against,
			bool checkForFailOperators, params ComparisonOperator[] passOperators)
		{
			PerformAssertComparisons(msgPrefix, input, against, MajMinBuildInfo.LooseCompare, checkForFailOperators, passOperators);
		}


		/// <summary>
		/// Expects TryParse to return false. PerformAssertParse returns right after that check when
		/// failure is expected, so the 0 and null passed here are never compared with anything.
		/// </summary>
		private void AssertParseFail(string msgPrefix, string str)
		{
			PerformAssertParse(msgPrefix, str, false, 0, null);
		}


		/// <summary>
		/// expectedMinor is nullable so a row can require that no second number was read, as with
		/// "4" or "4.x", separately from requiring a read 0.
		/// </summary>
		private void AssertParseSuccess(string msgPrefix, string str, int expectedMajor, int? expectedMinor)
		{
			PerformAssertParse(msgPrefix, str, true, expectedMajor, expectedMinor);
		}


		/// <summary>
		/// Builds a message holding the quoted input and its length, or NULL, then asserts that
		/// TryParse's result matches shouldPass. It checks the out value only when success was
		/// expected. Including the length separates whitespace cases: " 4" reports 2 where "4"
		/// reports 1.
		/// </summary>
		private MajMinBuildInfo PerformAssertParse(string msgPrefix, string str, bool shouldPass,
			int expectedMajor, int? expectedMinor)
		{
			MajMinBuildInfo retVal = null;

			msgPrefix = string.Format("{0}:\nstr:\t\tstr:{1}\n", msgPrefix, ((str != null) ? ("'" + str + "' " + str.Length) : "NULL"));
			// The bool is asserted before retVal is touched. If an expected success fails to
			// parse, the assertion throws here and the property reads below never run against
			// whatever TryParse left in retVal.
			Assert.That(MajMinBuildInfo.TryParse(str, out retVal), Is.EqualTo(shouldPass), msgPrefix + "Expected to successfully parse");

			// For expected failures the out value is returned unchecked, so nothing here
			// constrains what TryParse puts in it when it returns false.
			if (!shouldPass)
				return retVal;

			// MajorNumber is checked before MinorNumber, so a row with both wrong reports the
			// major mismatch first.
			Assert.That(retVal.MajorNumber, Is.EqualTo(expectedMajor), msgPrefix + "Major number");
			// A null expectedMinor asserts that MinorNumber is null, and a 0 asserts a present
			// zero. This is what separates "4" from "4.0" and "4.x" from "4.0".
			Assert.That(retVal.MinorNumber, Is.EqualTo(expectedMinor), msgPrefix + "Minor number");

			return retVal;
		}


		/// <summary>
		/// Shared engine for both grids. comparisonFunc(input, against, op) is read as "input op
		/// against". With checkForFailOperators set, the fail set is every ComparisonOperator value
		/// not in passOperators, so each pair is checked against the whole enum. For example,
		/// passing EqualTo, LessThanOrEqualTo and GreaterThanOrEqualTo makes NotEqualTo, LessThan,
		/// GreaterThan and any other enum value required to be false.
		/// </summary>
		private void PerformAssertComparisons(string msgPrefix, MajMinBuildInfo input, MajMinBuildInfo against,
			Func<MajMinBuildInfo, MajMinBuildInfo, ComparisonOperator, bool> comparisonFunc,
			bool checkForFailOperators, params ComparisonOperator[] passOperators)
		{
			// passOperators is handed over as GetEnumValues' whole params array, so T is inferred
			// as ComparisonOperator and the listed values are removed from the full set of enum
			// values.
			ComparisonOperator[] failOperators = checkForFailOperators
				? GetEnumValues(passOperators)
				: null;

			// Null operands print as <NULL>. Other operands are appended to an empty string, which
			// calls the instance's ToString, so a failure shows both values and the block label.
			string testPrefix = string.Format("{0}:\nInput:\t\t{1}\nAgainst:\t{2}\n\n",
				msgPrefix,
				((input != null) ? (string.Empty + input) : "<NULL>"),
				((against != null) ? (string.Empty + against) : "<NULL>")
			);

			// A params argument given no operators arrives as an empty array, not null. This check
			// therefore only matters for a caller passing null explicitly.
			if (passOperators != null)
			{
				// NUnit assertions throw on the first mismatch, so once one pass operator fails,
				// the later operators for the same pair are not evaluated.
				for (int i = 0; i < passOperators.Length; i++)
					Assert.True(comparisonFunc(input, against, passOperators[i]), testPrefix + "expected to pass: " + passOperators[i]);
			}

			// Runs after the pass loop, so a pair that wrongly fails a listed operator is reported
			// before any unlisted operator is tried.
			if (failOperators != null)
			{
				for (int i = 0; i < failOperators.Length; i++)
					Assert.False(comparisonFunc(input, against, failOperators[i]), testPrefix + "expected to fail: " + failOperators[i]);
			}
		}


		/// <summary>
		/// Returns every value of T except those equal to an entry of excludingVals, and returns
		/// the full array when the exclusions are null or empty. T must be an enum type, because
		/// Enum.GetValues throws for other types. Equality uses EqualityComparer&lt;T&gt;.Default,
		/// so the generic code does no boxing through object.Equals.
		/// </summary>
		private static T[] GetEnumValues<T>(params T[] excludingVals)
		{
			// Enum.GetValues returns an array whose element type is the enum itself, which is why
			// the cast to T[] succeeds for an enum T.
			T[] values = (T[])(Enum.GetValues(typeof(T)));
			// Each value is kept only if no exclusion equals it, so repeated entries in
			// excludingVals change nothing. The result keeps the order Enum.GetValues produced.
			return ((excludingVals == null) || (excludingVals.Length == 0))
				? values
				: values.Where(e => !excludingVals.Any(ev => (EqualityComparer<T>.Default.Equals(ev, e)))).ToArray();
		}


		/// <summary>
		/// Empty hook called first by InitTester. Anything added here runs before RemoveData in
		/// that method.
		/// </summary>
		private void RegisterListeners()
		{
		}

		/// <summary>
		/// Empty hook called by WindUpTester ahead of RemoveData. It is the counterpart to
		/// RegisterListeners.
		/// </summary>
		private void UnregisterListeners()
		{
		}

		/// <summary>
		/// Empty hook called from both InitTester and WindUpTester, so any clearing added here runs
		/// twice per setup and teardown pair.
		/// </summary>
		private void RemoveData()
		{
		}
	}
}
