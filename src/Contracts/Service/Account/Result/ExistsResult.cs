/*
 * Whether an account matches a credential.
 */
namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
    public class ExistsResult : Contracts.Result
    {
        public bool AccountExists
        {
            get;
            set;
        }

        public ExistsResult() : base() { }
    }
}
