using RestaurantApp;

namespace SelsaRio.Classes
{
    /// <summary>
    /// One challenge of the client's card as the coupon pages show it.
    /// </summary>
    public class ChallengeModel
    {
        public ChallengeModel(LoyaltyChallenge challenge)
        {
            Challenge = challenge;
        }

        public LoyaltyChallenge Challenge { get; }

        public string ImageUrl => Challenge.Image;

        public string ChallengeTitle => Challenge.Title;

        public string ChallengePointsText => Challenge.Points + " pts";

        public string ChallengeDescription => Challenge.Description;

        /// <summary>Current over target, from 0 to 1; a challenge done more than asked stays full.</summary>
        public double ChallengeProgress => Challenge.Target <= 0 ? 0 : Math.Min(1d, (double)Challenge.Current / Challenge.Target);

        public string CurrentProgress => Challenge.Current.ToString();

        public string TargetProgress => "/" + Challenge.Target;
    }
}
