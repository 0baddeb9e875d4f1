/*
 * Replaces selected ASP.NET Core Identity error messages with localized shared-resource text. The
 * standard error codes are kept, since each Code is the overridden method's own name, and errors
 * not overridden here keep the base describer's text.
 */
using Microsoft.Extensions.Localization;
using Master.Shared;
using Microsoft.AspNetCore.Identity;

namespace Master.Resources;

public class MultilanguageIdentityErrorDescriber : IdentityErrorDescriber
{
    private readonly IStringLocalizer<SharedResource> _localizer;

    public MultilanguageIdentityErrorDescriber(IStringLocalizer<SharedResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Resource keys do not always mirror the method name: a password mismatch reads
    /// IncorrectPassword, and an already associated login reads UserAlreadyExists.
    /// </summary>
    public override IdentityError PasswordMismatch()
    {
        return new IdentityError
        {
            Code = nameof(PasswordMismatch),
            Description = _localizer["IncorrectPassword"]
        };
    }

    public override IdentityError LoginAlreadyAssociated()
    {
        return new IdentityError
        {
            Code = nameof(LoginAlreadyAssociated),
            Description = _localizer["UserAlreadyExists"]
        };
    }

    /// <summary>
    /// The rejected value is inserted through string.Format, so the localized text may use only
    /// placeholder {0}. A higher index throws FormatException, and leaving out {0} simply drops the
    /// value.
    /// </summary>
    public override IdentityError InvalidUserName(string userName)
    {
        return new IdentityError
        {
            Code = nameof(InvalidUserName),
            Description = string.Format(_localizer["InvalidUserName"], userName)
        };
    }

    public override IdentityError InvalidEmail(string email)
    {
        return new IdentityError
        {
            Code = nameof(InvalidEmail),
            Description = string.Format(_localizer["InvalidEmail"], email)
        };
    }

    /// <summary>
    /// Duplicate user names and e-mails map to the UserNameAlreadyTaken and EmailAlreadyTaken keys,
    /// with the taken value as {0}.
    /// </summary>
    public override IdentityError DuplicateUserName(string userName)
    {
        return new IdentityError
        {
            Code = nameof(DuplicateUserName), 
            Description = string.Format(_localizer["UserNameAlreadyTaken"], userName)
        };
    }

    public override IdentityError DuplicateEmail(string email)
    {
        return new IdentityError
        {
            Code = nameof(DuplicateEmail),
            Description = string.Format(_localizer["EmailAlreadyTaken"], email)
        };
    }

    /// <summary>
    /// The argument is the required minimum length, e.g. 8, not the length of the rejected
    /// password.
    /// </summary>
    public override IdentityError PasswordTooShort(int length)
    {
        return new IdentityError
        {
            Code = nameof(PasswordTooShort),
            Description = string.Format(_localizer["InvalidPasswordCharactersQuantity"], length)
        };
    }

    /// <summary>
    /// The four character-class rules below take no argument, so their resource strings are used
    /// without any formatting.
    /// </summary>
    public override IdentityError PasswordRequiresNonAlphanumeric()
    {
        return new IdentityError
        {
            Code = nameof(PasswordRequiresNonAlphanumeric),
            Description = _localizer["InvalidPasswordAlphanumericCharactersQuantity"]
        };
    }

    public override IdentityError PasswordRequiresDigit()
    {
        return new IdentityError
        {
            Code = nameof(PasswordRequiresDigit),
            Description = _localizer["InvalidPasswordDigitssQuantity"]
        };
    }

    public override IdentityError PasswordRequiresLower()
    {
        return new IdentityError
        {
            Code = nameof(PasswordRequiresLower),
            Description = _localizer["InvalidPasswordLowerCaseCharactersQuantity"]
        };
    }

    public override IdentityError PasswordRequiresUpper()
    {
        return new IdentityError
        {
            Code = nameof(PasswordRequiresUpper),
            Description = _localizer["InvalidPasswordUpperCaseCharactersQuantity"]
        };
    }
}
