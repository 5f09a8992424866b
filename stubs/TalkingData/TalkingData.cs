// Replaces the TalkingData game analytics SDK (TalkingDataGA, TDGAAccount, TDGAMission, TDGAVirtualCurrency, AccountType): nothing is sent; each call is recorded in TalkingDataGA.calls.
using System.Collections.Generic;
using System.Globalization;

public enum AccountType { TYPE1 }

public static class TalkingDataGA
{
    public static readonly List<string> calls = new List<string>();

    internal static void Record(string call, params object[] args)
    {
        string[] parts = new string[args.Length];
        for (int i = 0; i < args.Length; i++)
            parts[i] = System.Convert.ToString(args[i], CultureInfo.InvariantCulture);
        calls.Add(call + "(" + string.Join(",", parts) + ")");
    }

    public static void OnStart(string appID, string channelId)
    {
        Record("OnStart", appID, channelId);
    }

    public static void OnEnd()
    {
        Record("OnEnd");
    }
}

public class TDGAAccount
{
    public static TDGAAccount current;
    public string accountId;
    public string accountName;
    public AccountType accountType;
    public string gameServer;
    public int level;

    public static TDGAAccount SetAccount(string accountId)
    {
        TalkingDataGA.Record("SetAccount", accountId);
        current = new TDGAAccount { accountId = accountId };
        return current;
    }

    public void SetAccountName(string accountName)
    {
        TalkingDataGA.Record("SetAccountName", accountName);
        this.accountName = accountName;
    }

    public void SetAccountType(AccountType type)
    {
        TalkingDataGA.Record("SetAccountType", type);
        accountType = type;
    }

    public void SetGameServer(string gameServer)
    {
        TalkingDataGA.Record("SetGameServer", gameServer);
        this.gameServer = gameServer;
    }

    public void SetLevel(int level)
    {
        TalkingDataGA.Record("SetLevel", level);
        this.level = level;
    }
}

public static class TDGAMission
{
    public static void OnBegin(string missionId)
    {
        TalkingDataGA.Record("TDGAMission.OnBegin", missionId);
    }

    public static void OnCompleted(string missionId)
    {
        TalkingDataGA.Record("TDGAMission.OnCompleted", missionId);
    }

    public static void OnFailed(string missionId, string cause)
    {
        TalkingDataGA.Record("TDGAMission.OnFailed", missionId, cause);
    }
}

public static class TDGAVirtualCurrency
{
    public static void OnChargeRequest(string orderId, string iapId, float currencyAmount, string currencyType, float virtualCurrencyAmount, string paymentType)
    {
        TalkingDataGA.Record("TDGAVirtualCurrency.OnChargeRequest", orderId, iapId, currencyAmount, currencyType, virtualCurrencyAmount, paymentType);
    }

    public static void OnChargeSuccess(string orderId)
    {
        TalkingDataGA.Record("TDGAVirtualCurrency.OnChargeSuccess", orderId);
    }

    public static void OnReward(int virtualCurrencyAmount, string reason)
    {
        TalkingDataGA.Record("TDGAVirtualCurrency.OnReward", virtualCurrencyAmount, reason);
    }
}
