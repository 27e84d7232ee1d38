/*
 * Groups constant strings by the GAHelper parameter they match: screen name, event category,
 * action and value.
 */
namespace PrivacyCore.Models.Constants
{
    /// <summary>
    /// Analytics names; the *Int values are the licence server's error codes that go with each
    /// failure.
    /// </summary>
    public static class GAConfig
    {
        /// <summary>
        /// Nested static classes keep each group under its own prefix, such as
        /// GAConfig.EventCategory.Licensing.
        /// </summary>
        public static class Screenview
        {
            public const string WelcomeScreen = "Welcome";
        }

        public static class EventCategory
        {
            public const string Installation = "Installation";
            public const string Licensing = "Licensing";
        }

        public static class EventAction
        {
            public const string ActivationFailure = "Activation Failure";
        }

        public static class EventValue
        {
            public const string ActivationKeyMaxActivation = "Activation key max activation";
            /// <summary>
            /// Codes are kept as strings because GAHelper sends every hit field as a string; each
            /// one follows the message it pairs with.
            /// </summary>
            public const string ActivationKeyMaxActivationInt = "124";
            public const string AccountDisabled = "Account disabled";
            public const string AccountDisabledInt = "121";
            public const string ActivationKeyNotFound = "Activation key not found";
            public const string ActivationKeyNotFoundInt = "101";
            public const string ActivationFailureUnknown = "Activation failure unknown";
            public const string ActivationFailureUnknownInt = "0";
        }
    }
}
