using Zenvoro.Content;
using NUnit;
using NUnit.Framework;
using eldalio.Tests;

[QnDTestFixture]
public class ContentConfigTests
{
    public ContentConfigTests()
    {

    }

    [QnDSetup]
    public void Setup()
    {

    }

    /// <summary>
    /// Steps must run in this order: each setter changes one part, and the expected values assume
    /// the parts set before are still in place.
    /// </summary>
    [QnDTest]
    public void TestSettingPaths()
    {
        // Construct an empty config.
        ContentConfig config = new ContentConfig();
        config.SetName("Chocolate");
        Assert.True(config.Name == "Chocolate", "That name was set correctly");

        // Set some files/basepath/url.
        config.SetPath("MyFile.txt", "MyBaseDir/CoolDir");
        Assert.That(config.RelativeFilePath, Is.EqualTo("MyFile.txt"), "That setting path worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/CoolDir/MyFile.txt"), "That setting path worked correctly - FullFilePath");
        Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/CoolDir/MyFile.txt"), "That setting path worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting path worked correctly - IsExplicitlyUrl");

        // Set base path.
        config.SetBaseDirectory("MyBaseDir/LameDir");
        // Replacing only the base keeps the relative file and recomputes both the full path and
        // the URL from it.
        Assert.That(config.RelativeFilePath, Is.EqualTo("MyFile.txt"), "That setting base dir worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/LameDir/MyFile.txt"), "That setting base dir worked correctly - FullFilePath");
        Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/LameDir/MyFile.txt"), "That setting base dir worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting base dir worked correctly - IsExplicitlyUrl");

        // Set filename.
        config.SetRelativeFilePath("UrFile.txt");
        // Replacing only the relative file keeps the base set by SetBaseDirectory.
        Assert.That(config.RelativeFilePath, Is.EqualTo("UrFile.txt"), "That setting relative path worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/LameDir/UrFile.txt"), "That setting relative path worked correctly - FullFilePath");
        Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/LameDir/UrFile.txt"), "That setting relative path worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting relative path worked correctly - IsExplicitlyUrl");

        // Set a file name with a space.
        config.SetRelativeFilePath("A File.txt");
        Assert.That(config.RelativeFilePath, Is.EqualTo("A File.txt"), "That setting relative path with a space worked correctly - RelativeFilePath");
        Assert.That(config.FullFilePath, Is.EqualTo("MyBaseDir/LameDir/A File.txt"), "That setting relative path with a space worked correctly - FullFilePath");
        // The space is escaped as %20 only in the URL; RelativeFilePath and FullFilePath keep the
        // literal space.
        Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/LameDir/A%20File.txt"), "That setting relative path with a space worked correctly - Url");
        Assert.True(!config.IsExplicitlyUrl, "That setting relative path with a space worked correctly - IsExplicitlyUrl");


        // Set url.
        config.SetUrl("file://MyBaseDir/CoolDir/MyFile.txt");
        // Setting a URL directly clears both paths to null or empty, keeps the URL exactly as
        // given and sets IsExplicitlyUrl.
        Assert.True(string.IsNullOrEmpty(config.RelativeFilePath), "That setting a url worked correctly - RelativeFilePath");
        Assert.True(string.IsNullOrEmpty(config.FullFilePath), "That setting a url worked correctly - FullFilePath");
        Assert.That(config.Url, Is.EqualTo("file://MyBaseDir/CoolDir/MyFile.txt"), "That setting a url worked correctly - Url");
        Assert.True(config.IsExplicitlyUrl, "That setting a url worked correctly - IsExplicitlyUrl");

    }
}
