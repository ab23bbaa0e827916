/*
 * Round-trips AvatarInfo through XML and checks how WWWForm encodes a long value.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UserProfile;
using Xunit;

public class UserProfileDataTests
{
    [Fact]
    public void AvatarXmlSentToServerReadsBackOnLeaderboard()
    {
        var xml = new AvatarInfo { SelectedCharacterCode = "Kerim", PurchasableIds = new long[] { 1001, 4000001 } }.ToXml();
        var avatar = AvatarInfo.LoadFromXmlString(xml);
        Assert.Equal("Kerim", avatar.SelectedCharacterCode);
        Assert.Equal(new long[] { 1001, 4000001 }, avatar.PurchasableIds);
        var form = new WWWForm();
        // 4000000000 is above int.MaxValue, so the form must write all of its digits.
        form.AddField(new KeyValuePair<string, object>("id", 4000000000L));
        Assert.Equal("id=4000000000", Encoding.UTF8.GetString(form.data));
    }
}
