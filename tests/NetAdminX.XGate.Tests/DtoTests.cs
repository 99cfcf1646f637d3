/*
 * Checks that the reply DTOs read snake_case JSON under default serializer options, so the names
 * come from the DTOs themselves, and which defaults missing fields leave.
 */
using System.Text.Json;
using NetAdminX.App.Service.XGateFeature.XGateCatalouge.Dtos;
using Xunit;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Tests;

public class DtoTests
{
    [Fact]
    public void Replies_ReadUnderTheirSnakeCaseNames()
    {
        var iam = JsonSerializer.Deserialize<IamResultDto>(
            """{"azure_user_id":"u1","expires_at_unix":1700000000,"issuer":"iss","sso_email":"a@b.c"}""")!;
        Assert.Equal(("u1", 1700000000L, "iss", "a@b.c"), (iam.AzureUserId, iam.ExpiresAtUnix, iam.Issuer, iam.SsoEmail));
        // 4102444800 exceeds Int32.MaxValue, so ExpiresAtUnix must hold a 64-bit value.
        Assert.Equal(4102444800L, JsonSerializer.Deserialize<IamResultDto>("""{"expires_at_unix":4102444800}""")!.ExpiresAtUnix);
        Assert.Equal("123456", JsonSerializer.Deserialize<OneTimeCodeDto>("""{"code":"123456"}""")!.Code);
        Assert.Equal("tok", JsonSerializer.Deserialize<TokenResponse>("""{"access_token":"tok"}""")!.AccessToken);
    }

    [Fact]
    public void Replies_LackingAFieldKeepTheDocumentedDefault()
    {
        var iam = JsonSerializer.Deserialize<IamResultDto>("{}")!;
        // An empty object leaves all four IamResultDto properties null, whereas Code and
        // AccessToken default to the empty string.
        Assert.Equal((null, null, null, null), (iam.AzureUserId, iam.ExpiresAtUnix, iam.Issuer, iam.SsoEmail));
        Assert.Equal("", JsonSerializer.Deserialize<OneTimeCodeDto>("{}")!.Code);
        Assert.Equal("", JsonSerializer.Deserialize<TokenResponse>("{}")!.AccessToken);
    }
}
