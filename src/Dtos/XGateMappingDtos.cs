/*
 * Declares JSON shapes and a ready-made HTML page. The three data classes map snake_case JSON keys
 * onto PascalCase properties through JsonPropertyName, so System.Text.Json reads and writes them
 * by those exact keys whatever naming policy is set. SsoRedirectDto holds a complete,
 * self-contained HTML document with inline CSS and an inline SVG, and no scripts or external
 * files. The page tells the user the app is running and that the page may be closed. Nothing here
 * holds logic; the types only carry data between serialization and the code that uses them.
 */
using System.Text.Json.Serialization;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Dtos;

/// <summary>
/// Carries identity claims. All four members are nullable, so a payload that omits any of them
/// still deserializes and leaves that member null; callers must check each one before use.
/// </summary>
public class IamResultDto
{
    /// <summary>
    /// Bound to the JSON key azure_user_id; stays null when the key is missing.
    /// </summary>
    [JsonPropertyName("azure_user_id")]
    public string? AzureUserId { get; set; }

    /// <summary>
    /// Seconds since the Unix epoch.
    /// </summary>
    [JsonPropertyName("expires_at_unix")]
    public long? ExpiresAtUnix { get; set; }

    /// <summary>
    /// Read from the key issuer and stored as given, with no check or normalization here.
    /// </summary>
    [JsonPropertyName("issuer")]
    public string? Issuer { get; set; }

    /// <summary>
    /// Bound to sso_email; like the other members it is not validated, so any string in the JSON is
    /// accepted.
    /// </summary>
    [JsonPropertyName("sso_email")]
    public string? SsoEmail { get; set; }
}

/// <summary>
/// Wraps a single value under the JSON key code; being sealed, it cannot be subclassed to add
/// fields.
/// </summary>
public sealed class OneTimeCodeDto
{
    /// <summary>
    /// Starts as an empty string, so a payload without the code key gives empty rather than null.
    /// </summary>
    [JsonPropertyName("code")]
    public string Code { get; set; } = "";
}

/// <summary>
/// Maps only the access_token member of a reply; other keys in the JSON are ignored on
/// deserialization by default because no property matches them.
/// </summary>
public sealed class TokenResponse
{
    /// <summary>
    /// Defaults to empty when access_token is absent, so a missing token shows up as an empty
    /// string, not null.
    /// </summary>
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; } = "";
}

/// <summary>
/// A static holder for HTML markup rather than a serialized type: it has no JSON attributes and
/// cannot be instantiated.
/// </summary>
public static class SsoRedirectDto
{
    /// <summary>
    /// A public static field that is not readonly, so any code can replace the page at run time.
    /// The markup forces a dark color scheme and centers one card with a check icon, a running
    /// message and a Connected badge. The raw string literal keeps the HTML verbatim, including
    /// unescaped double quotes, and strips no indentation because the closing quotes sit at column
    /// zero.
    /// </summary>
    public static string SsoContent = """
<!doctype html>
<html lang="en">
<head>
  <meta charset="utf-8" />
  <meta name="viewport" content="width=device-width, initial-scale=1" />
  <title>XGate</title>

  <!-- Force dark UI for the page -->
  <meta name="color-scheme" content="dark" />
  <style>
    :root{
      --bg: #070A12;
      --card: rgba(255,255,255,.06);
      --card-border: rgba(255,255,255,.12);
      --text: rgba(255,255,255,.92);
      --muted: rgba(255,255,255,.72);
      --shadow: 0 22px 80px rgba(0,0,0,.55);
      --radius: 22px;
      --glow: rgba(99,102,241,.30);
      --glow2: rgba(16,185,129,.20);
      --glow3: rgba(236,72,153,.16);
    }

    *{ box-sizing: border-box; }
    html, body{ height: 100%; }

    body{
      margin: 0;
      font-family: ui-sans-serif, system-ui, -apple-system, Segoe UI, Roboto, Helvetica, Arial, "Apple Color Emoji","Segoe UI Emoji";
      color: var(--text);
      background:
        radial-gradient(1200px 800px at 20% 10%, var(--glow), transparent 60%),
        radial-gradient(1000px 700px at 80% 30%, var(--glow2), transparent 55%),
        radial-gradient(900px 700px at 50% 90%, var(--glow3), transparent 60%),
        var(--bg);
      display: grid;
      place-items: center;
      padding: 28px;
    }

    .card{
      width: min(720px, 100%);
      border-radius: var(--radius);
      background: var(--card);
      border: 1px solid var(--card-border);
      box-shadow: var(--shadow);
      backdrop-filter: blur(16px);
      -webkit-backdrop-filter: blur(16px);
      padding: 28px;
      position: relative;
      overflow: hidden;
    }

    .card::before{
      content:"";
      position:absolute;
      inset:-2px;
      background: linear-gradient(120deg,
        rgba(99,102,241,.50),
        rgba(16,185,129,.35),
        rgba(236,72,153,.30));
      filter: blur(28px);
      opacity: .22;
      pointer-events:none;
    }

    .content{
      position: relative;
      display:flex;
      gap: 18px;
      align-items: flex-start;
    }

    .icon{
      flex: 0 0 auto;
      width: 46px; height: 46px;
      border-radius: 16px;
      display:grid; place-items:center;
      border: 1px solid var(--card-border);
      background: rgba(255,255,255,.05);
    }

    h1{
      margin: 0;
      font-size: 20px;
      line-height: 1.2;
      letter-spacing: -0.02em;
    }

    p{
      margin: 10px 0 0;
      font-size: 16px;
      line-height: 1.55;
      color: var(--muted);
    }

    .badge{
      display:inline-flex;
      align-items:center;
      gap: 8px;
      margin-top: 14px;
      padding: 8px 12px;
      border-radius: 999px;
      border: 1px solid rgba(255,255,255,.14);
      background: rgba(255,255,255,.06);
      color: rgba(255,255,255,.82);
      font-size: 13px;
      font-weight: 600;
    }

    .dot{
      width: 8px;
      height: 8px;
      border-radius: 999px;
      background: rgba(16,185,129,.95);
      box-shadow: 0 0 0 4px rgba(16,185,129,.12);
    }
  </style>
</head>

<body>
  <main class="card" role="main" aria-live="polite">
    <div class="content">
      <div class="icon" aria-hidden="true">
        <!-- check icon -->
        <svg width="22" height="22" viewBox="0 0 24 24" fill="none" aria-hidden="true">
          <path d="M20 6L9 17l-5-5"
                stroke="currentColor"
                stroke-width="2.2"
                stroke-linecap="round"
                stroke-linejoin="round" />
        </svg>
      </div>

      <div>
        <h1>XGate is running</h1>
        <p>Your app <strong>XGate</strong> is run and you can close this page.</p>

        <div class="badge" aria-label="Status">
          <span class="dot" aria-hidden="true"></span>
          Connected
        </div>
      </div>
    </div>
  </main>
</body>
</html>
""";

    /// <summary>
    /// Holds the same markup as SsoContent as a private compile-time constant, so it can be read
    /// only inside this class and cannot change at run time; editing one copy does not change the
    /// other.
    /// </summary>
    private const string content = """
<!doctype html>
<html lang="en">
<head>
  <meta charset="utf-8" />
  <meta name="viewport" content="width=device-width, initial-scale=1" />
  <title>XGate</title>

  <!-- Force dark UI for the page -->
  <meta name="color-scheme" content="dark" />
  <style>
    :root{
      --bg: #070A12;
      --card: rgba(255,255,255,.06);
      --card-border: rgba(255,255,255,.12);
      --text: rgba(255,255,255,.92);
      --muted: rgba(255,255,255,.72);
      --shadow: 0 22px 80px rgba(0,0,0,.55);
      --radius: 22px;
      --glow: rgba(99,102,241,.30);
      --glow2: rgba(16,185,129,.20);
      --glow3: rgba(236,72,153,.16);
    }

    *{ box-sizing: border-box; }
    html, body{ height: 100%; }

    body{
      margin: 0;
      font-family: ui-sans-serif, system-ui, -apple-system, Segoe UI, Roboto, Helvetica, Arial, "Apple Color Emoji","Segoe UI Emoji";
      color: var(--text);
      background:
        radial-gradient(1200px 800px at 20% 10%, var(--glow), transparent 60%),
        radial-gradient(1000px 700px at 80% 30%, var(--glow2), transparent 55%),
        radial-gradient(900px 700px at 50% 90%, var(--glow3), transparent 60%),
        var(--bg);
      display: grid;
      place-items: center;
      padding: 28px;
    }

    .card{
      width: min(720px, 100%);
      border-radius: var(--radius);
      background: var(--card);
      border: 1px solid var(--card-border);
      box-shadow: var(--shadow);
      backdrop-filter: blur(16px);
      -webkit-backdrop-filter: blur(16px);
      padding: 28px;
      position: relative;
      overflow: hidden;
    }

    .card::before{
      content:"";
      position:absolute;
      inset:-2px;
      background: linear-gradient(120deg,
        rgba(99,102,241,.50),
        rgba(16,185,129,.35),
        rgba(236,72,153,.30));
      filter: blur(28px);
      opacity: .22;
      pointer-events:none;
    }

    .content{
      position: relative;
      display:flex;
      gap: 18px;
      align-items: flex-start;
    }

    .icon{
      flex: 0 0 auto;
      width: 46px; height: 46px;
      border-radius: 16px;
      display:grid; place-items:center;
      border: 1px solid var(--card-border);
      background: rgba(255,255,255,.05);
    }

    h1{
      margin: 0;
      font-size: 20px;
      line-height: 1.2;
      letter-spacing: -0.02em;
    }

    p{
      margin: 10px 0 0;
      font-size: 16px;
      line-height: 1.55;
      color: var(--muted);
    }

    .badge{
      display:inline-flex;
      align-items:center;
      gap: 8px;
      margin-top: 14px;
      padding: 8px 12px;
      border-radius: 999px;
      border: 1px solid rgba(255,255,255,.14);
      background: rgba(255,255,255,.06);
      color: rgba(255,255,255,.82);
      font-size: 13px;
      font-weight: 600;
    }

    .dot{
      width: 8px;
      height: 8px;
      border-radius: 999px;
      background: rgba(16,185,129,.95);
      box-shadow: 0 0 0 4px rgba(16,185,129,.12);
    }
  </style>
</head>

<body>
  <main class="card" role="main" aria-live="polite">
    <div class="content">
      <div class="icon" aria-hidden="true">
        <!-- check icon -->
        <svg width="22" height="22" viewBox="0 0 24 24" fill="none" aria-hidden="true">
          <path d="M20 6L9 17l-5-5"
                stroke="currentColor"
                stroke-width="2.2"
                stroke-linecap="round"
                stroke-linejoin="round" />
        </svg>
      </div>

      <div>
        <h1>XGate is running</h1>
        <p>Your app <strong>XGate</strong> is run and you can close this page.</p>

        <div class="badge" aria-label="Status">
          <span class="dot" aria-hidden="true"></span>
          Connected
        </div>
      </div>
    </div>
  </main>
</body>
</html>
""";
}
