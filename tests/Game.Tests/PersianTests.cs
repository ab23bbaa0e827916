/*
 * Checks the Persian text helpers against fixed expected strings. Persian() turns logical-order
 * text into reversed presentation-form glyphs, while digit and Latin runs keep their own inner
 * order. DePersian() undoes this, already shaped text passes through unchanged, and SingleLine and
 * ValidPersian clean up and vet usernames.
 */
using Xunit;

public class PersianTests
{
    [Fact]
    public void ShapesIntoVisualOrderAndBack()
    {
        // The same text as the pre-shaped message in SceneLoader.CheckRegisteredUserAndLoadScene.
        Assert.Equal(".ﯼﺪﺸﻧ ﻞﺻﻭ ﺭﻭﺮﺳ ﻪﺑ\n\r؟ﯽﺷ ﻞﺻﻭ ﯽﯾﺍﻮﺧ ﯽﻣ",
            "به سرور وصل نشدی.".Persian() + "\n\r" + "می خوایی وصل شی؟".Persian());
        Assert.Equal("به سرور وصل نشدی.", ".ﯼﺪﺸﻧ ﻞﺻﻭ ﺭﻭﺮﺳ ﻪﺑ".DePersian());
    }

    [Fact]
    public void DigitsAndLatinKeepTheirOrder()
    {
        Assert.Equal("ﻪﮑﺳ 25", "25 سکه".Persian());
        Assert.Equal("ali reza ﻡﺎﻧ", "نام ali reza".Persian());
        Assert.Equal("25 سکه", "ﻪﮑﺳ 25".DePersian());
    }

    [Fact]
    public void AlreadyShapedTextIsLeftAsItIs()
    {
        Assert.Equal("ﻰﮔﺩﺍﻮﻧﺎﺧ ﻡﺎﻧ", "ﻰﮔﺩﺍﻮﻧﺎﺧ ﻡﺎﻧ".Persian());
    }

    [Fact]
    public void UsernamesAreOneLineOfLettersDigitsAndUnderscores()
    {
        // The spaces and breaks at the ends are dropped, and the inner \r\n becomes a single
        // space.
        Assert.Equal("ali_1 reza", " ali_1\r\nreza\n".SingleLine());
        Assert.True("ali_1".ValidPersian());
        Assert.True("علی".ValidPersian());
        Assert.False("ali reza".ValidPersian());
        Assert.False("".ValidPersian());
    }
}
