/// <summary>
/// Integer enumerations whose members carry explicit values, so casts and stored numbers depend on
/// those values, not on declaration order.
/// </summary>
public enum ReleaseStamp : int
{
    Stamp20051206 = 20051206,
    Stamp20051205 = 20051205,
    Stamp20051204 = 20051204,
    Stamp20051203 = 20051203,
    Stamp20051202 = 20051202,
}

/// <summary>
/// default(ScanState) is Value0, because the default of any enum is 0.
/// </summary>
public enum ScanState : int
{
    Minus1 = -1,
    Value2 = 2,
    Value1 = 1,
    Value0 = 0,
}

public enum PatchStamp : int
{
    Patch20051124 = 20051124,
    Patch20051123 = 20051123,
    Patch20050906 = 20050906,
    Patch20050905 = 20050905,
}

/// <summary>
/// Any int casts to TokenKind, named or not, so a value may match no member here.
/// </summary>
public enum TokenKind : int
{
    Code129 = 129,
    Code241 = 241,
    Code41 = 41,
    Code106 = 106,
    Code40 = 40,
    Code127 = 127,
    Code128 = 128,
    Code130 = 130,
    Code48 = 48,
    Code189 = 189,
    Code35 = 35,
    Code98 = 98,
    Code52 = 52,
    Code59 = 59,
    Code239 = 239,
    Code56 = 56,
    Code34 = 34,
    Code62 = 62,
    Code43 = 43,
    Code61 = 61,
    Code104 = 104,
    Code36 = 36,
    Code122 = 122,
    Code60 = 60,
    Code175 = 175,
    Code0 = 0,
    Code256 = 256,
    Code240 = 240,
    Code167 = 167,
    Code165 = 165,
    Code58 = 58,
    Code231 = 231,
    Code108 = 108,
    Code99 = 99,
    Code42 = 42,
    Code173 = 173,
}

public enum HotfixStamp : int
{
    Hotfix20090408 = 20090408,
    Hotfix20070401 = 20070401,
    Hotfix20090123 = 20090123,
    Hotfix20070323 = 20070323,
    Hotfix20070322 = 20070322,
}

/// <summary>
/// No member has the value 0, so default(ImportMode) matches none of them.
/// </summary>
public enum ImportMode : int
{
    Option5 = 5,
    Option2 = 2,
    Option1 = 1,
    Option6 = 6,
    Option4 = 4,
    Option3 = 3,
}
