namespace Logiciel_Assistant_LOL.I18n;

/// <summary>Translated strings for the nav panel's Login sub-view.</summary>
public sealed record NavLoginDict(
    string Title,
    string Subtitle,
    string Google,
    string GoogleWaiting,
    string Or,
    string EmailLabel,
    string PasswordLabel,
    string Submit,
    string Submitting,
    string Cancel,
    string ErrAuthUnavailable,
    string ErrGoogle,
    string ErrEmptyFields,
    string ErrSignIn,
    string ErrBadCredentials,
    string ErrGoogleTimeout,
    string ErrGoogleCancelled,
    string ErrGoogleNoCode,
    string ErrTokenExchange);
