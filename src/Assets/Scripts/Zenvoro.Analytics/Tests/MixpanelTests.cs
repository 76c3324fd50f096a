/*
 * Unit tests for how profile update data is held and turned into Mixpanel update JSON. The first
 * test reuses one MixpanelUpdateInstructions and checks how its setters keep linked values in
 * step: IP with IgnoreIP, Name with FirstName and LastName, and the nullable Time and Created. The
 * second test fills one instructions object, sets up a MixpanelAnalytics with key, token and
 * distinct id, and then runs six rounds that change only Operation. Each round calls
 * GenUpdateDataJSON, parses the string with JSONObject and checks every field. JSONArrayHasValue
 * is the helper that searches the array the Unset round is expected to produce.
 */
using UnityEngine;
using System;
using System.Linq;
using eldalio.Tests;
using NUnit.Framework;
namespace Zenvoro.Analytics.Tests
{
    /// <summary>
    /// The fixture has no fields, and each test builds its own MixpanelUpdateInstructions and
    /// MixpanelAnalytics, so the tests share no state and do not depend on the order they run in.
    /// </summary>
    [QnDTestFixture]
    public class MixpanelTests
    {
        public MixpanelTests()
        {
        }

        /// <summary>
        /// Setup and teardown call the same private hooks in mirrored order: setup registers
        /// listeners and then removes data, and teardown unregisters them and then removes data
        /// again, so RemoveData runs at both ends of a test.
        /// </summary>
        [QnDSetup]
        public void InitTester()
        {
            RegisterListeners();
            RemoveData();
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            UnregisterListeners();
            RemoveData();
        }

        /// <summary>
        /// Tests the properties of the update instructions
        /// </summary>
        [QnDTest]
        public void MixpanelUpdateInstructionsTests()
        {
            // One instance is reused for every block below, so each block starts from the state
            // the previous one left. The name blocks rely on this, because setting only FirstName
            // or only LastName keeps the other part from the block before.
            string tmpTestStr = null;
            MixpanelUpdateInstructions updateInst = null;
            updateInst = new MixpanelUpdateInstructions();
            // test Time
            tmpTestStr = "Time tests: Parsing: ";
            // Time is a nullable DateTime: assigning a value makes HasValue true, and the value
            // reads back unchanged.
            updateInst.Time = new DateTime(2012, 5, 25, 22, 2, 1, DateTimeKind.Utc);
            Assert.True(updateInst.Time.HasValue, tmpTestStr + ".Time.HasValue");
            Assert.That(updateInst.Time.Value, Is.EqualTo(new DateTime(2012, 5, 25, 22, 2, 1, DateTimeKind.Utc)), tmpTestStr + ".Time");
            // IgnoreTime is set while Time still holds a value, and only the flag is checked
            // afterwards.
            updateInst.IgnoreTime = true;
            Assert.True(updateInst.IgnoreTime, tmpTestStr + ".IgnoreTime.HasValue");

            // test IP
            tmpTestStr = "IP tests: '0.0.0.0': ";
            updateInst.IP = "0.0.0.0";
            Assert.That(updateInst.IP, Is.EqualTo("0.0.0.0"), tmpTestStr + ".IP");
            Assert.False(updateInst.IgnoreIP, tmpTestStr + ".IgnoreIP");

            tmpTestStr = "IP tests: Force setting '0': ";
            // "0" is stored as the IP text itself and turns IgnoreIP on, so the same value serves
            // both as the address and as the ignore marker.
            updateInst.IP = "0";
            Assert.That(updateInst.IP, Is.EqualTo("0"), tmpTestStr + ".IP");
            Assert.True(updateInst.IgnoreIP, tmpTestStr + ".IgnoreIP");
            tmpTestStr = "IP tests: '0.0.0.1': ";

            // Assigning a real address again turns IgnoreIP back off, so the flag follows the
            // current IP and does not stay set.
            updateInst.IP = "0.0.0.1";
            Assert.That(updateInst.IP, Is.EqualTo("0.0.0.1"), tmpTestStr + ".IP");
            Assert.False(updateInst.IgnoreIP, tmpTestStr + ".IgnoreIP");
            tmpTestStr = "IP tests: IgnoreIP=true: ";

            updateInst.IgnoreIP = true;
            Assert.That(updateInst.IP, Is.EqualTo("0"), tmpTestStr + ".IP");
            Assert.True(updateInst.IgnoreIP, tmpTestStr + ".IgnoreIP");

            // test Name
            tmpTestStr = "Name tests: Bob Marley: ";
            // Assigning Name splits it at a space, so a two-word name gives one word to FirstName
            // and one to LastName. Name itself is read back from the two parts joined by a single
            // space, and the blocks below depend on this.
            updateInst.Name = "Bob Marley";
            Assert.That(updateInst.Name, Is.EqualTo("Bob Marley"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Bob"), tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("Marley"), tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: Ziggy: ";
            // Only FirstName changes here. LastName keeps the value from the previous split, and
            // Name is rebuilt as the new first part, a space and the kept last part.
            updateInst.FirstName = "Ziggy";
            Assert.That(updateInst.Name, Is.EqualTo("Ziggy Marley"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Ziggy"), tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("Marley"), tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: WhoKnows: ";
            // Changing only LastName also keeps the first name from the previous block, so Name is
            // again rebuilt from both parts.
            updateInst.LastName = "WhoKnows";
            Assert.That(updateInst.Name, Is.EqualTo("Ziggy WhoKnows"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Ziggy"), tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("WhoKnows"), tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: Jimi Hendrix: ";
            // Replacing both parts one after the other gives a Name equal to the two joined by one
            // space, the same as assigning the full name at once.
            updateInst.FirstName = "Jimi";
            updateInst.LastName = "Hendrix";
            Assert.That(updateInst.Name, Is.EqualTo("Jimi Hendrix"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Jimi"), tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("Hendrix"), tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: null: ";
            // A null Name clears both parts, and Name then reads null rather than a lone
            // separator.
            updateInst.Name = null;
            Assert.Null(updateInst.Name, tmpTestStr + ".Name");
            Assert.Null(updateInst.FirstName, tmpTestStr + ".FirstName");
            Assert.Null(updateInst.LastName, tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: last name null: ";
            updateInst.Name = "Bob Marley";
            // With LastName null, the join drops the separator, so Name reads as the first name
            // alone with no trailing space.
            updateInst.LastName = null;
            Assert.That(updateInst.Name, Is.EqualTo("Bob"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Bob"), tmpTestStr + ".FirstName");
            Assert.Null(updateInst.LastName, tmpTestStr + ".LastName");
            
            tmpTestStr = "Name tests: first name null: ";
            updateInst.Name = "Bob Marley";
            // This is the mirror case: with FirstName null, Name is the last name alone with no
            // leading space.
            updateInst.FirstName = null;
            Assert.That(updateInst.Name, Is.EqualTo("Marley"), tmpTestStr + ".Name");
            Assert.Null(updateInst.FirstName, tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("Marley"), tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: 'Prince': ";
            // A single word with no space goes entirely to FirstName, and LastName stays null.
            updateInst.Name = "Prince";
            Assert.That(updateInst.Name, Is.EqualTo("Prince"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Prince"), tmpTestStr + ".FirstName");
            Assert.Null(updateInst.LastName, tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: 'Prince ': ";
            // A trailing space is expected to make no difference: the word still becomes
            // FirstName, LastName stays null, and Name reads back without the space.
            updateInst.Name = "Prince ";
            Assert.That(updateInst.Name, Is.EqualTo("Prince"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Prince"), tmpTestStr + ".FirstName");
            Assert.Null(updateInst.LastName, tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: ' Nelson': ";
            // A leading space is not handled like the trailing one. The word after the space
            // becomes LastName and FirstName is null, unlike the single-word case, where the word
            // went to FirstName. Name reads back without the space because the null part is
            // dropped when joining.
            updateInst.Name = " Nelson";
            Assert.That(updateInst.Name, Is.EqualTo("Nelson"), tmpTestStr + ".Name");
            Assert.Null(updateInst.FirstName, tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("Nelson"), tmpTestStr + ".LastName");

            tmpTestStr = "Name tests: 'Prince Rogers Nelson': ";
            // With three words the split falls at the last space. Everything before it, including
            // the inner space, becomes FirstName, and only the final word becomes LastName.
            updateInst.Name = "Prince Rogers Nelson";
            Assert.That(updateInst.Name, Is.EqualTo("Prince Rogers Nelson"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Prince Rogers"), tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("Nelson"), tmpTestStr + ".LastName");
            
            // test email
            tmpTestStr = "Email tests: 'test@example.com'";
            // Email and Phone have no linked values: each is expected to read back exactly as
            // assigned, with no reformatting of the text or the digits.
            updateInst.Email = "test@example.com";
            Assert.That(updateInst.Email, Is.EqualTo("test@example.com"), tmpTestStr + ".Email");

            // test phone
            tmpTestStr = "Phone tests: '123456789'";
            updateInst.Phone = "123456789";
            Assert.That(updateInst.Phone, Is.EqualTo("123456789"), tmpTestStr + ".Phone");

            tmpTestStr = "Created tests: 1/1/2000";
            // Created is a nullable DateTime like Time. Assigning null afterwards must leave
            // HasValue false, which is how an absent creation date is expressed.
            updateInst.Created = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            Assert.True(updateInst.Created.HasValue, tmpTestStr + ".Created.HasValue");
            Assert.That(updateInst.Created.Value, Is.EqualTo(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)), tmpTestStr + ".Created");
            
            tmpTestStr = "Created tests: null";
            updateInst.Created = null;
            Assert.False(updateInst.Created.HasValue, tmpTestStr + ".Created.HasValue");
        }


        /// <summary>
        /// Tests GenUpdateDataJSON.
        /// All resulting JSON is parsed with JSONObject and tested
        /// </summary>
        [QnDTest]
        public void MixpanelUpdateJSONTests()
        {
            // test data
            string tmpTestStr = null;
            // These locals are reused across the six operation rounds below. Each round overwrites
            // resultStr, resultJSON and both field holders, so no round checks anything left over
            // from an earlier one.
            string resultStr = null;
            JSONObject resultJSON = null;
            JSONObject resultJSONField = null;
            JSONObject resultJSONSubField = null;

            MixpanelAnalytics analytics = null;

            MixpanelUpdateInstructions updateInst = null;
            // init data object
            tmpTestStr = "Create initial data: ";
            // One instructions object carries every profile field plus one custom value. Later
            // rounds change only Operation, so any difference in the generated JSON comes from the
            // operation alone.
            updateInst = new MixpanelUpdateInstructions();
            updateInst.Time = new DateTime(2013, 6, 26, 23, 3, 2, DateTimeKind.Utc);
            updateInst.IP = "0.1.2.3";
            updateInst.Email = "test@example.com";
            updateInst.Name = "Bob Marley";
            updateInst.Created = new DateTime(2012, 5, 25, 22, 2, 1, DateTimeKind.Utc);
            updateInst.Phone = "123456789";
            updateInst.Operation = MixpanelUpdateOperation.Set;
            // Vals holds custom properties by key. "num" is expected in the JSON without a $
            // prefix, unlike the built-in fields, and as a JSON number rather than a string.
            updateInst.Vals["num"] = 1;
            analytics = new MixpanelAnalytics();
            // Init takes the API key first and the token second, as the APIKey and MixpanelToken
            // checks below confirm. The token is what each round expects as $token.
            analytics.Init("myapikey", "mytoken");
            // The distinct id is set before any JSON is generated, and every round expects it back
            // as $distinct_id.
            analytics.SetDistinctID("mydistinctid");

            // test init data
            Assert.That(updateInst.IP, Is.EqualTo("0.1.2.3"), tmpTestStr + ".Ip");
            // These checks confirm the inputs were stored before any JSON is built, so a failure
            // in a later round points at GenUpdateDataJSON rather than at the instructions object.
            Assert.True(updateInst.Time.HasValue, tmpTestStr + ".Time.HasValue");
            Assert.That(updateInst.Time.Value, Is.EqualTo(new DateTime(2013, 6, 26, 23, 3, 2, DateTimeKind.Utc)), tmpTestStr + ".Time");
            Assert.NotNull(updateInst.Vals, tmpTestStr + ".Vals");
            Assert.That(updateInst.Operation, Is.EqualTo(MixpanelUpdateOperation.Set), tmpTestStr + ".Operation");
            Assert.That(updateInst.Email, Is.EqualTo("test@example.com"), tmpTestStr + ".Email");
            Assert.True(updateInst.Created.HasValue, tmpTestStr + ".Created.HasValue");
            Assert.That(updateInst.Created.Value, Is.EqualTo(new DateTime(2012, 5, 25, 22, 2, 1, DateTimeKind.Utc)), tmpTestStr + ".Created");
            Assert.That(updateInst.Phone, Is.EqualTo("123456789"), tmpTestStr + ".Phone");
            Assert.That(updateInst.Name, Is.EqualTo("Bob Marley"), tmpTestStr + ".Name");
            Assert.That(updateInst.FirstName, Is.EqualTo("Bob"), tmpTestStr + ".FirstName");
            Assert.That(updateInst.LastName, Is.EqualTo("Marley"), tmpTestStr + ".LastName");
            Assert.That(updateInst.Vals["num"], Is.EqualTo(1), tmpTestStr + ".Vals[num]");
            Assert.That(analytics.APIKey, Is.EqualTo("myapikey"), tmpTestStr + "analytics.APIKey");
            Assert.That(analytics.MixpanelToken, Is.EqualTo("mytoken"), tmpTestStr + "analytics.MixpanelToken");
            Assert.That(analytics.DistinctID, Is.EqualTo("mydistinctid"), tmpTestStr + "analytics.DistinctID");

            // $set
            // $first_name
            // $last_name
            // $email
            // $created
            // num - custom

            // make sure the updateData functioned correctly
            tmpTestStr = "UpdateDataJSON Test1 (set):";
            // In the Set round the result must be a non-null, non-empty string before it is
            // parsed, so a generator that returns nothing fails here with a clear message instead
            // of inside the parser.
            resultStr = analytics.GenUpdateDataJSON(updateInst);
            Assert.NotNull(resultStr, tmpTestStr + ".resultStr == null");
            Assert.That(resultStr, Is.Not.EqualTo(String.Empty), tmpTestStr + ".resultStr");

            // make sure the json is right
            resultJSON = new JSONObject(resultStr, -2, false, false);
            // The test treats a NULL-typed result as a failed parse of the generated string.
            Assert.That(resultJSON.type, Is.Not.EqualTo(JSONObject.Type.NULL), tmpTestStr + ".resultJSON.type");
            
            // The four top-level fields checked next ($token, $distinct_id, $ip and $time) are
            // expected the same way in every round, whatever the Operation.
            resultJSONField = resultJSON.GetField("$token");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$token == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mytoken"), tmpTestStr + ".$token");

            // $distinct_id
            resultJSONField = resultJSON.GetField("$distinct_id");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$distinct_id == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mydistinctid"), tmpTestStr + ".$distinct_id");

            // $ip
            resultJSONField = resultJSON.GetField("$ip");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$ip == null");
            // $ip is expected to carry the IP text unchanged.
            Assert.That(resultJSONField.str, Is.EqualTo("0.1.2.3"), tmpTestStr + ".$ip");

            // $time
            resultJSONField = resultJSON.GetField("$time");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$time == null");
            // $time is the Time value as whole seconds since the Unix epoch. For 2013-06-26
            // 23:03:02 UTC: 2013-01-01 is 1356998400, plus 176 days (15206400 s) is 1372204800,
            // plus 23:03:02 (82982 s) gives 1372287782.
            Assert.That(resultJSONField.n, Is.EqualTo(1372287782), tmpTestStr + ".$time");

            // $set
            resultJSONField = resultJSON.GetField("$set");
            // $set is expected to be an object holding the profile fields. The built-in fields
            // have $-prefixed keys, and Name appears through its split parts, $first_name and
            // $last_name.
            Assert.NotNull(resultJSONField, tmpTestStr + ".$set == null");
            Assert.That(resultJSONField.type, Is.EqualTo(JSONObject.Type.OBJECT), tmpTestStr + ".$set.type");
            
            // $email
            resultJSONSubField = resultJSONField.GetField("$email");
            Assert.That(resultJSONSubField.str, Is.EqualTo("test@example.com"), tmpTestStr + ".$email");
            // $first_name
            resultJSONSubField = resultJSONField.GetField("$first_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Bob"), tmpTestStr + ".$first_name");
            // $last_name
            resultJSONSubField = resultJSONField.GetField("$last_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Marley"), tmpTestStr + ".$last_name");
            // $created
            resultJSONSubField = resultJSONField.GetField("$created");
            // $created is expected as year-month-day, a T, then hours:minutes:seconds with no zone
            // suffix and no fractions. Here Created 2012-05-25 22:02:01 UTC becomes
            // "2012-05-25T22:02:01".
            Assert.That(resultJSONSubField.str, Is.EqualTo("2012-05-25T22:02:01"), tmpTestStr + ".$created");
            // $phone
            resultJSONSubField = resultJSONField.GetField("$phone");
            Assert.That(resultJSONSubField.str, Is.EqualTo("123456789"), tmpTestStr + ".$phone");
            // num - custom
            resultJSONSubField = resultJSONField.GetField("num");
            // The custom value is read through n, the numeric field, so the 1 from Vals must
            // arrive as a JSON number.
            Assert.That(resultJSONSubField.n, Is.EqualTo(1), tmpTestStr + ".num");

            // $set_once
            // $first_name
            // $last_name
            // $email
            // $created
            // num - custom

            // make sure the updateData functioned correctly
            tmpTestStr = "UpdateDataJSON Test1 (set_once):";
            // In the SetOnce round only the Operation changes. The expected layout is identical to
            // Set except that the object sits under $set_once.
            updateInst.Operation = MixpanelUpdateOperation.SetOnce;
            resultStr = analytics.GenUpdateDataJSON(updateInst);
            Assert.NotNull(resultStr, tmpTestStr + ".resultStr == null");
            Assert.That(resultStr, Is.Not.EqualTo(String.Empty), tmpTestStr + ".resultStr");

            // make sure the json is right
            resultJSON = new JSONObject(resultStr, -2, false, false);
            Assert.That(resultJSON.type, Is.Not.EqualTo(JSONObject.Type.NULL), tmpTestStr + ".resultJSON.type");

            resultJSONField = resultJSON.GetField("$token");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$token == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mytoken"), tmpTestStr + ".$token");

            // $distinct_id
            resultJSONField = resultJSON.GetField("$distinct_id");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$distinct_id == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mydistinctid"), tmpTestStr + ".$distinct_id");

            // $ip
            resultJSONField = resultJSON.GetField("$ip");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$ip == null");
            Assert.That(resultJSONField.str, Is.EqualTo("0.1.2.3"), tmpTestStr + ".$ip");

            // $time
            resultJSONField = resultJSON.GetField("$time");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$time == null");
            Assert.That(resultJSONField.n, Is.EqualTo(1372287782), tmpTestStr + ".$time");

            // $set_once
            resultJSONField = resultJSON.GetField("$set_once");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$set_once == null");
            Assert.That(resultJSONField.type, Is.EqualTo(JSONObject.Type.OBJECT), tmpTestStr + ".$set_once.type");
            
            // $email
            resultJSONSubField = resultJSONField.GetField("$email");
            Assert.That(resultJSONSubField.str, Is.EqualTo("test@example.com"), tmpTestStr + ".$email");
            // $first_name
            resultJSONSubField = resultJSONField.GetField("$first_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Bob"), tmpTestStr + ".$first_name");
            // $last_name
            resultJSONSubField = resultJSONField.GetField("$last_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Marley"), tmpTestStr + ".$last_name");
            // $created
            resultJSONSubField = resultJSONField.GetField("$created");
            Assert.That(resultJSONSubField.str, Is.EqualTo("2012-05-25T22:02:01"), tmpTestStr + ".$created");
            // $phone
            resultJSONSubField = resultJSONField.GetField("$phone");
            Assert.That(resultJSONSubField.str, Is.EqualTo("123456789"), tmpTestStr + ".$phone");
            // num - custom
            resultJSONSubField = resultJSONField.GetField("num");
            Assert.That(resultJSONSubField.n, Is.EqualTo(1), tmpTestStr + ".num");

            // $add


            // make sure the updateData functioned correctly
            tmpTestStr = "UpdateDataJSON Test1 (add):";
            // In the Add round the same object of fields, string ones included, is expected under
            // the key $add. The test checks only the layout.
            updateInst.Operation = MixpanelUpdateOperation.Add;
            resultStr = analytics.GenUpdateDataJSON(updateInst);
            Assert.NotNull(resultStr, tmpTestStr + ".resultStr == null");
            Assert.That(resultStr, Is.Not.EqualTo(String.Empty), tmpTestStr + ".resultStr");

            // make sure the json is right
            resultJSON = new JSONObject(resultStr, -2, false, false);
            Assert.That(resultJSON.type, Is.Not.EqualTo(JSONObject.Type.NULL), tmpTestStr + ".resultJSON.type");

            resultJSONField = resultJSON.GetField("$token");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$token == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mytoken"), tmpTestStr + ".$token");

            // $distinct_id
            resultJSONField = resultJSON.GetField("$distinct_id");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$distinct_id == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mydistinctid"), tmpTestStr + ".$distinct_id");

            // $ip
            resultJSONField = resultJSON.GetField("$ip");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$ip == null");
            Assert.That(resultJSONField.str, Is.EqualTo("0.1.2.3"), tmpTestStr + ".$ip");

            // $time
            resultJSONField = resultJSON.GetField("$time");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$time == null");
            Assert.That(resultJSONField.n, Is.EqualTo(1372287782), tmpTestStr + ".$time");

            // $add
            resultJSONField = resultJSON.GetField("$add");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$add == null");
            Assert.That(resultJSONField.type, Is.EqualTo(JSONObject.Type.OBJECT), tmpTestStr + ".$add.type");
            
            // $email
            resultJSONSubField = resultJSONField.GetField("$email");
            Assert.That(resultJSONSubField.str, Is.EqualTo("test@example.com"), tmpTestStr + ".$email");
            // $first_name
            resultJSONSubField = resultJSONField.GetField("$first_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Bob"), tmpTestStr + ".$first_name");
            // $last_name
            resultJSONSubField = resultJSONField.GetField("$last_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Marley"), tmpTestStr + ".$last_name");
            // $created
            resultJSONSubField = resultJSONField.GetField("$created");
            Assert.That(resultJSONSubField.str, Is.EqualTo("2012-05-25T22:02:01"), tmpTestStr + ".$created");
            // $phone
            resultJSONSubField = resultJSONField.GetField("$phone");
            Assert.That(resultJSONSubField.str, Is.EqualTo("123456789"), tmpTestStr + ".$phone");
            // num - custom
            resultJSONSubField = resultJSONField.GetField("num");
            Assert.That(resultJSONSubField.n, Is.EqualTo(1), tmpTestStr + ".num");

            // $append

            // make sure the updateData functioned correctly
            tmpTestStr = "UpdateDataJSON Test1 (append):";
            // The Append round expects the same object layout again, under $append.
            updateInst.Operation = MixpanelUpdateOperation.Append;
            resultStr = analytics.GenUpdateDataJSON(updateInst);
            Assert.NotNull(resultStr, tmpTestStr + ".resultStr == null");
            Assert.That(resultStr, Is.Not.EqualTo(String.Empty), tmpTestStr + ".resultStr");

            // make sure the json is right
            resultJSON = new JSONObject(resultStr, -2, false, false);
            Assert.That(resultJSON.type, Is.Not.EqualTo(JSONObject.Type.NULL), tmpTestStr + ".resultJSON.type");

            resultJSONField = resultJSON.GetField("$token");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$token == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mytoken"), tmpTestStr + ".$token");

            // $distinct_id
            resultJSONField = resultJSON.GetField("$distinct_id");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$distinct_id == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mydistinctid"), tmpTestStr + ".$distinct_id");

            // $ip
            resultJSONField = resultJSON.GetField("$ip");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$ip == null");
            Assert.That(resultJSONField.str, Is.EqualTo("0.1.2.3"), tmpTestStr + ".$ip");

            // $time
            resultJSONField = resultJSON.GetField("$time");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$time == null");
            Assert.That(resultJSONField.n, Is.EqualTo(1372287782), tmpTestStr + ".$time");

            // $append
            resultJSONField = resultJSON.GetField("$append");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$append == null");
            Assert.That(resultJSONField.type, Is.EqualTo(JSONObject.Type.OBJECT), tmpTestStr + ".$append.type");
            
            // $email
            resultJSONSubField = resultJSONField.GetField("$email");
            Assert.That(resultJSONSubField.str, Is.EqualTo("test@example.com"), tmpTestStr + ".$email");
            // $first_name
            resultJSONSubField = resultJSONField.GetField("$first_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Bob"), tmpTestStr + ".$first_name");
            // $last_name
            resultJSONSubField = resultJSONField.GetField("$last_name");
            Assert.That(resultJSONSubField.str, Is.EqualTo("Marley"), tmpTestStr + ".$last_name");
            // $created
            resultJSONSubField = resultJSONField.GetField("$created");
            Assert.That(resultJSONSubField.str, Is.EqualTo("2012-05-25T22:02:01"), tmpTestStr + ".$created");
            // $phone
            resultJSONSubField = resultJSONField.GetField("$phone");
            Assert.That(resultJSONSubField.str, Is.EqualTo("123456789"), tmpTestStr + ".$phone");
            // num - custom
            resultJSONSubField = resultJSONField.GetField("num");
            Assert.That(resultJSONSubField.n, Is.EqualTo(1), tmpTestStr + ".num");

            // $unset
            // $email
            // $first_name
            // $last_name
            // $created
            // $phone
            // num - custom

            // make sure the updateData functioned correctly
            tmpTestStr = "UpdateDataJSON Test1 (unset):";
            // In the Unset round $unset is expected to be an array of property names rather than
            // an object of values. It should list the six keys that carried values in the earlier
            // rounds ($email, $first_name, $last_name, $created, $phone and num). The count check
            // after the searches rules out extra or duplicate names.
            updateInst.Operation = MixpanelUpdateOperation.Unset;
            resultStr = analytics.GenUpdateDataJSON(updateInst);
            Assert.NotNull(resultStr, tmpTestStr + ".resultStr == null");
            Assert.That(resultStr, Is.Not.EqualTo(String.Empty), tmpTestStr + ".resultStr");

            // make sure the json is right
            resultJSON = new JSONObject(resultStr, -2, false, false);
            Assert.That(resultJSON.type, Is.Not.EqualTo(JSONObject.Type.NULL), tmpTestStr + ".resultJSON.type");

            resultJSONField = resultJSON.GetField("$token");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$token == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mytoken"), tmpTestStr + ".$token");

            // $distinct_id
            resultJSONField = resultJSON.GetField("$distinct_id");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$distinct_id == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mydistinctid"), tmpTestStr + ".$distinct_id");

            // $ip
            resultJSONField = resultJSON.GetField("$ip");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$ip == null");
            Assert.That(resultJSONField.str, Is.EqualTo("0.1.2.3"), tmpTestStr + ".$ip");

            // $time
            resultJSONField = resultJSON.GetField("$time");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$time == null");
            Assert.That(resultJSONField.n, Is.EqualTo(1372287782), tmpTestStr + ".$time");

            // $unset
            resultJSONField = resultJSON.GetField("$unset");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$unset == null");
            // Each name is searched with JSONArrayHasValue, so the order of entries in the array
            // does not matter to the test.
            Assert.That(resultJSONField.type, Is.EqualTo(JSONObject.Type.ARRAY), tmpTestStr + ".$unset.type");

            // $email
            Assert.True(JSONArrayHasValue(resultJSONField, "$email"), tmpTestStr + ".$email");
            // $first_name
            Assert.True(JSONArrayHasValue(resultJSONField, "$first_name"), tmpTestStr + ".$first_name");
            // $last_name
            Assert.True(JSONArrayHasValue(resultJSONField, "$last_name"), tmpTestStr + ".$last_name");
            // $created
            Assert.True(JSONArrayHasValue(resultJSONField, "$created"), tmpTestStr + ".$created");
            // $phone
            Assert.True(JSONArrayHasValue(resultJSONField, "$phone"), tmpTestStr + ".$phone");
            // num - custom
            Assert.True(JSONArrayHasValue(resultJSONField, "num"), tmpTestStr + ".num");

            // make sure there are only 6 sub fields
            Assert.That(resultJSONField.Count, Is.EqualTo(6), tmpTestStr + ".resultJSONSubField.count");

            // $delete
            // "$delete": ""

            // make sure the updateData functioned correctly
            tmpTestStr = "UpdateDataJSON Test1 (delete):";
            // The Delete round still requires the four top-level fields. $delete is expected to be
            // a plain string rather than an object or array, so no property names or values are
            // expected for this operation.
            updateInst.Operation = MixpanelUpdateOperation.Delete;
            resultStr = analytics.GenUpdateDataJSON(updateInst);
            Assert.NotNull(resultStr, tmpTestStr + ".resultStr == null");
            Assert.That(resultStr, Is.Not.EqualTo(String.Empty), tmpTestStr + ".resultStr");

            // make sure the json is right
            resultJSON = new JSONObject(resultStr, -2, false, false);
            Assert.That(resultJSON.type, Is.Not.EqualTo(JSONObject.Type.NULL), tmpTestStr + ".resultJSON.type");

            resultJSONField = resultJSON.GetField("$token");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$token == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mytoken"), tmpTestStr + ".$token");

            // $distinct_id
            resultJSONField = resultJSON.GetField("$distinct_id");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$distinct_id == null");
            Assert.That(resultJSONField.str, Is.EqualTo("mydistinctid"), tmpTestStr + ".$distinct_id");

            // $ip
            resultJSONField = resultJSON.GetField("$ip");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$ip == null");
            Assert.That(resultJSONField.str, Is.EqualTo("0.1.2.3"), tmpTestStr + ".$ip");

            // $time
            resultJSONField = resultJSON.GetField("$time");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$time == null");
            Assert.That(resultJSONField.n, Is.EqualTo(1372287782), tmpTestStr + ".$time");

            // $delete
            resultJSONField = resultJSON.GetField("$delete");
            Assert.NotNull(resultJSONField, tmpTestStr + ".$delete == null");
            Assert.That(resultJSONField.type, Is.EqualTo(JSONObject.Type.STRING), tmpTestStr + ".$delete.type");
            Assert.That(resultJSONField.str, Is.EqualTo(String.Empty), tmpTestStr + ".$delete");
        }

        /// <summary>
        /// Reports whether a JSONObject array holds an element equal to val, comparing only like
        /// with like: numbers with numbers, booleans with booleans and strings with strings. A null
        /// object, a non-array or an empty array gives false before any element is looked at.
        /// </summary>
        private bool JSONArrayHasValue(JSONObject jsonObj, System.Object val)
        {
            if (jsonObj == null)
                return false;

            if (jsonObj.type != JSONObject.Type.ARRAY)
                return false;

            if (jsonObj.Count == 0)
                return false;

            // val is sorted into a mode once, before the loop: 1 for any numeric type, 2 for bool,
            // 3 for string and 0 for anything else. Mode 0 includes a null val, because every "is"
            // test fails on null. No element can match in mode 0, so the loop falls through to
            // false.
            int valMode = 0;
            if (val is SByte ||
                val is Byte ||
                val is Int16 ||
                val is UInt16 ||
                val is Int32 ||
                val is UInt32 ||
                val is Int64 ||
                val is UInt64 ||
                val is Single ||
                val is Double ||
                val is Decimal)
            {
                valMode = 1;
            }
            else if (val is Boolean)
            {
                valMode = 2;
            }
            else if (val is String)
            {
                valMode = 3;
            }
            else
                valMode = 0;

            // Elements are scanned in order, and the first match returns true. Types are never
            // converted across kinds, so the string "1" never matches the number 1.
            for (int i = 0; i < jsonObj.Count; i++)
            {
                JSONObject tmpObj = jsonObj[i];
                // A null element is skipped; it does not end the search.
                if (tmpObj == null)
                    continue;

                if(tmpObj.IsNumber && valMode == 1)
                {
                    // Numbers are compared exactly after val is converted to Single, with no
                    // tolerance. For example, an int 1, a long 1 and a double 1.0 all match an
                    // element whose n is 1.
                    if(tmpObj.n == Convert.ToSingle(val))
                        return true;
                }
                else if(tmpObj.IsBool && valMode == 2)
                {
                    // The cast cannot fail, because mode 2 is chosen only when val is a Boolean.
                    if(tmpObj.b == (bool)val)
                        return true;
                }
                else if(tmpObj.IsString && valMode == 3 && tmpObj.str == val.ToString())
                {
                    // The string branch does its equality test in the condition. val.ToString is
                    // reached only in mode 3, where val is a non-null string.
                    return true;
                }
            }

            // Reached when no element matched, including when every element was null or of another
            // kind.
            return false;
        }

        #region private methods

        private void RegisterListeners()
        {
        }

        private void UnregisterListeners()
        {
        }

        private void RemoveData()
        {
        }

        #endregion
    }
}
