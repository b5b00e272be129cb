/*
 * Interface for an API result that exposes its Status through getStatus.
 */
namespace Com.Google.Android.Gms.Common.Api {
public interface Result {
Com.Google.Android.Gms.Common.Api.Status getStatus();
}
}
