/*
 * Tests the Shared value objects: JSON as bare values, the state of each Seq type derived from its
 * raw number, normalization of code input, validation of bank, postal and prefecture codes, the
 * range and ordering of GallenoCode, RohoKikanNumber built from a prefix, and JapaneseDate era
 * display.
 */
using System.Text.Json;
using Lanletro.Shared.ValueObjects;
using Xunit;

namespace Lanletro.Tests.Shared;

public class ValueObjectTests
{
    /// <summary>
    /// Mixes a Seq, a nullable Seq, a list of ids, an empty code and an id, so one round trip
    /// covers each shape.
    /// </summary>
    private sealed record Body(GallenoSeq Office, LocationSeq? Location, List<UserId> Users, KikinOrgCode Code, CustomerId Customer);

    [Fact]
    public void Dto_round_trips_as_plain_json_values()
    {
        var body = new Body(GallenoSeq.Existing(12), null, [UserId.FromRaw("u-1")], KikinOrgCode.Empty, CustomerId.FromRaw("289999"));

        var json = JsonSerializer.Serialize(body);

        // Each value object is written as its raw number or string. Both the empty KikinOrgCode
        // and the null LocationSeq are written as null.
        Assert.Equal("""{"Office":12,"Location":null,"Users":["u-1"],"Code":null,"Customer":"289999"}""", json);
        Assert.Equal(body.Office, JsonSerializer.Deserialize<Body>(json)!.Office);
        Assert.Equal(body.Users, JsonSerializer.Deserialize<Body>(json)!.Users);
        // A JSON null reads back as an empty code, not as a null reference.
        Assert.True(JsonSerializer.Deserialize<Body>(json)!.Code.IsNull());
        // A negative raw number reads as a provisional sequence.
        Assert.Equal(LocationSeq.Provisional(-2), JsonSerializer.Deserialize<LocationSeq>("-2"));
    }

    [Fact]
    public void Seq_state_follows_the_raw_value()
    {
        // Raw 0 means Unset, a positive number Existing, and a negative number Provisional, which
        // is not persisted.
        Assert.Equal(DepartmentSeq.Unset, DepartmentSeq.FromRaw(0));
        Assert.Equal(DepartmentSeq.Existing(7), DepartmentSeq.FromRaw(7));
        Assert.True(LocationSeq.FromRaw(-1).State == SeqState.Provisional && !LocationSeq.FromRaw(-1).IsPersisted());
        // Interpolation prints the raw number.
        Assert.Equal("7", $"{DepartmentSeq.Existing(7)}");
    }

    [Fact]
    public void Code_input_is_trimmed_narrowed_and_zero_padded()
    {
        // Spaces trimmed, the full-width ５ narrowed, then zero-padded to two digits.
        Assert.Equal("05", KikinOrgCode.FromInput(" ５ ").Value);
        // This code pads to three digits.
        Assert.Equal("007", QualificationCode.FromInput("7").Value);
        Assert.Equal("ab", JimuUnionCode.FromInput("ab").Value); // not numeric: kept for the range check
        // Whitespace-only input gives a null value.
        Assert.Null(LocationCode.FromInput("  ").Value);
        Assert.Equal("5", TransBankCode.FromInput("05").Value); // stored unpadded
        // Four characters fail this code's length rule.
        Assert.False(LocalGovOrgCode.HasValidLength("1100"));
        Assert.False(JimuUnionCode.HasValidChars("1a"));
        // RequiredValue throws ArgumentException on an empty id.
        Assert.Throws<ArgumentException>(() => UserId.FromRaw("").RequiredValue("userId"));
    }

    [Fact]
    public void Bank_codes_validate_digits_and_canonicalise_to_fixed_width()
    {
        Assert.True(ZenginBankCode.IsValid("0005"));
        Assert.False(ZenginBankCode.IsValid("5"));
        // Short input is zero-padded to four digits.
        Assert.Equal("0005", ZenginBankCode.CanonicalizeInput("5"));
        Assert.Equal("001", ZenginBranchCode.Parse(" 001 ").Value);
        // Eight digits is too long; the next line pads five digits to seven.
        Assert.False(BankAccountNumber.HasValidLength("12345678"));
        Assert.Equal("0012345", BankAccountNumber.Parse("12345").Value);
        // A non-digit makes Parse throw FormatException.
        Assert.Throws<FormatException>(() => BankAccountNumber.Parse("12a"));
        // A null company code is valid.
        Assert.True(FbCompanyCode.IsValid(null));
        Assert.False(FbCompanyCode.IsValid("12-3"));
    }

    [Fact]
    public void Postal_and_prefecture_codes_accept_only_complete_values()
    {
        Assert.True(PostalCode.IsValid("123-4567", required: true));
        Assert.True(PostalCode.IsValid("", required: false));
        Assert.False(PostalCode.IsValid("", required: true));
        // The hyphen must come after the first three digits.
        Assert.False(PostalCode.IsValid("12-34567", required: false));
        // Full-width digits are narrowed and the hyphen is dropped.
        Assert.Equal("1234567", PostalCode.DigitsOnly("１２３-4567"));
        Assert.True(PrefectureCode.IsValid("47"));
        // 47 is valid, 48 is out of range.
        Assert.False(PrefectureCode.IsValid("48"));
    }

    [Fact]
    public void Galleno_code_parses_its_range_and_sorts_by_number()
    {
        // Leading zeros are dropped on output, so "0042" prints as "42". Seven digits and negative
        // input are rejected.
        Assert.True(GallenoCode.TryCreate("0042", out var code));
        Assert.Equal("42", code.ToString());
        Assert.False(GallenoCode.TryCreate("1000000", out _));
        Assert.False(GallenoCode.TryCreate("-1", out _));
        // Ordering is numeric with Empty first, so "9" sorts before "10", unlike string order.
        var sorted = new[] { GallenoCode.FromRaw("10"), GallenoCode.Empty, GallenoCode.FromRaw("9") }.Order().ToList();
        Assert.Equal([GallenoCode.Empty, GallenoCode.FromRaw("9"), GallenoCode.FromRaw("10")], sorted);
    }

    [Fact]
    public void Roho_kikan_number_fills_the_last_digit_from_the_row()
    {
        // A five-digit prefix plus the row digit 3 gives "123453"; a four-digit prefix gives "".
        Assert.Equal("123453", RohoKikanNumber.FromCommonPrefix("12345", 3));
        Assert.Equal("", RohoKikanNumber.FromCommonPrefix("1234", 3));
    }

    [Fact]
    public void Japanese_date_shows_the_era_or_nothing()
    {
        // The last flag picks 元 instead of 01 for the first year of the era.
        Assert.Equal("令和01年度", JapaneseDate.Parse("20190501", "D").ToDisplayString("ggyy年度", true, false));
        Assert.Equal("令和元年度", JapaneseDate.Parse("20190501", "D").ToDisplayString("ggyy年度", true, true));
        // A bare year does not yield a date, so nothing is shown.
        Assert.Equal("", JapaneseDate.Parse("2019", "D").ToDisplayString("ggyy年度", true, false));
    }
}
