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
    }
}
