/*
 * Checks InfoData's JSON handling. FromJson reads camelCase keys, leaves absent keys at their
 * defaults, and turns the literal null into a null record. ToJson writes the same keys, so its
 * output reads back to identical text. FromEncryptJson rebuilds a record from the bytes of a data
 * file and throws FormatException on the short byte array given.
 */
using System;
using System.IO;
using InfoDataType;
using Xunit;

public class InfoDataTests
{
    [Fact]
    public void FromJsonReadsKeysLeavesMissingOnesDefaultAndNullTextIsNull()
    {
        InfoData data = InfoData.FromJson("{\"isRated\":true,\"lastStage\":4,\"thumbnailName\":{\"normal\":\"n\"}}");

        Assert.True(data.IsRated);
        Assert.Equal(4, data.LastStage);
        Assert.Equal("n", data.ThumbnailName.Normal);
        Assert.False(data.IsLaunched);
        Assert.Equal(0, data.HintLife);
        // A nested object that is present but has only some keys still leaves its other members
        // null, and a missing nested object stays null too.
        Assert.Null(data.ThumbnailName.Custom);
        Assert.Null(data.ThumbnailSize);
        // The JSON literal null gives no record at all rather than an empty one.
        Assert.Null(InfoData.FromJson("null"));
    }

    [Fact]
    public void ToJsonKeepsTheKeysSoTheRecordReadsBackTheSame()
    {
        var data = new InfoData { IsShowHowToPlay = true, HintLife = 9, ThumbnailSize = new ThumbnailSize { Width = 3 } };

        string json = data.ToJson();

        Assert.Contains("\"isShowHowToPlay\":true", json);
        Assert.Contains("\"hintLife\":9", json);
        // Comparing the re-serialised text, rather than single fields, shows that reading and
        // writing again loses no key and changes no value.
        Assert.Equal(json, InfoData.FromJson(json).ToJson());
    }

    [Fact]
    public void FromEncryptJsonDecryptsTheBase64AesTextAndRefusesNonAsciiBytes()
    {
        InfoData data = InfoData.FromEncryptJson(File.ReadAllBytes("Data/record.enc"));

        Assert.True(data.IsLaunched);
        Assert.True(data.IsShowPrologue);
        Assert.Equal(7, data.LastStage);
        Assert.Equal("c", data.ThumbnailName.Custom);
        Assert.Equal(256, data.ThumbnailSize.Height);
        // These four bytes make it throw rather than return null or an empty record.
        Assert.Throws<FormatException>(() => InfoData.FromEncryptJson(new byte[] { 0xC3, 0xA9, 0xC3, 0xA9 }));
    }
}
