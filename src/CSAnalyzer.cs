/// <summary>
/// Static facade that forwards analytics calls to the AdBrixPlatform singleton. Each method fetches
/// AdBrixPlatform.Instance() and passes its arguments straight through, so callers never hold the
/// platform object themselves. Initialize calls Instance() and discards the result. Purchase maps
/// to AdBrixPurchase with the same arguments in the same order, and every other method maps to a
/// platform method of the same name.
/// </summary>
public static class CSAnalyzer
{
    public static void Initialize()
    {
        AdBrixPlatform.Instance();
    }
    public static void SetUserId(string userID)
    {
        AdBrixPlatform.Instance().SetUserId(userID);
    }
    public static void SetAge(int age)
    {
        AdBrixPlatform.Instance().SetAge(age);
    }
    public static void SetGender(int gender)
    {
        AdBrixPlatform.Instance().SetGender(gender);
    }
    public static void FirstTimeExperience(string name)
    {
        AdBrixPlatform.Instance().FirstTimeExperience(name);
    }
    public static void FirstTimeExperienceWithParam(string name, string param)
    {
        AdBrixPlatform.Instance().FirstTimeExperienceWithParam(name, param);
    }
    public static void Retention(string name)
    {
        AdBrixPlatform.Instance().Retention(name);
    }
    public static void RetentionWithParam(string name, string param)
    {
        AdBrixPlatform.Instance().RetentionWithParam(name, param);
    }
    public static void Purchase(string orderId, string productId, string productName,
         double price, int quantity, string currencyString, string category)
    {
        AdBrixPlatform.Instance().AdBrixPurchase(orderId, productId, productName, price, quantity, currencyString, category);
    }
}
