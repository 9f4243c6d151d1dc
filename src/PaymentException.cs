/*
 * Carries an EPAYMENT_RESULT out of a failing payment step. The result is either given directly or
 * mapped from an EERRORCODE, with a fallback chosen by the caller.
 */
using System;

public class PaymentException : Exception
{
    public EPAYMENT_RESULT Result { get; protected set; }

    public PaymentException(EPAYMENT_RESULT res)
    {
        Result = res;
    }

    /// <summary>
    /// NoLogin and PauthError both become NotLogin, and the three other listed codes each map to
    /// their own result. Any unlisted code leaves Result equal to def.
    /// </summary>
    public PaymentException(EERRORCODE code, EPAYMENT_RESULT def)
    {
        switch (code)
        {
            case EERRORCODE.AlreadyPayed:
                Result = EPAYMENT_RESULT.AlreadyBuy;
                break;
            case EERRORCODE.NoLogin:
            case EERRORCODE.PauthError:
                Result = EPAYMENT_RESULT.NotLogin;
                break;
            case EERRORCODE.DeviceDiff:
                Result = EPAYMENT_RESULT.Device_diff;
                break;
            case EERRORCODE.PauthTooLong:
                Result = EPAYMENT_RESULT.Pauth_too_long;
                break;  
            default:
                Result = def;
                break;
        }
    }
}
