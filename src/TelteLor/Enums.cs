namespace TelteLor
{
    public enum GiftTaste
    {
        Love,
        Like,
        Natural,
        Dislike,
        Hate
    }

    public enum Weather
    {
        Sunny,
        Rain,
        GreenRain,
        Snow,
        Lightning,
        Windy
    }
}
