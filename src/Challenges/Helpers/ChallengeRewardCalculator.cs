/*
 * Turns a player's wins in a challenge into a reward: a base locker (league and id), coins, gems,
 * and a count of extra cards split by rarity. The win ratio is the wins against the current user
 * id divided by the game count. There are two paths. The overload that takes RewardParameters
 * eases each amount between its min and max with Easing.EaseIn. The other path uses random draws
 * against cumulative probability tables and a power-based coin formula. Both paths share one
 * Random and the _quantityOfCardsPossibilities table, so SetupQuantityOfCardPossibilities must run
 * before the table-based card count reads it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GameSparks.Core;
using UnityEngine;

namespace Challenges.Helpers
    {
        public class ChallengeRewardCalculator
        {

            /// <summary>
            /// GetProbabilityLowerLimits turns these widths into the cutoffs 0, 0.1, 0.35, 0.65,
            /// 0.85, 0.95 and then about 1.0 twice. GetLeagueIdOfReward picks the first cutoff at
            /// or above its draw.
            /// </summary>
            private readonly double[] _leagueProbabilities = 
            {0.1, 0.25, 0.3, 0.2, 0.1, 0.05, 0.0, 0.0};  // these are the probability lower limits
            /// <summary>
            /// The cumulative cutoffs are 0, 0.4, 0.75 and 0.95, so GetLockerId can return ids 0 to
            /// 3.
            /// </summary>
            private readonly double[] _lockerIdProbabilities = {0.4, 0.35, 0.2, 0.05}; //  this controls how main edge or
                                                                                                   // two half edge lockers
                                                                                                   // are rewarded
                                                                                                   // (equivalent to 20, 19, 18 & 17 on the client)
                                                                                                   // see Edge.prefab #LegendaryEdge & #LegendaryEdge (1)
                                                                                                   // RM_RewardController, TotalMatchLockers()
            
            private readonly double[] _quantityOfCardsProbabilities = {0.05, 0.1, 0.15, 0.2, 0.4, 0.07, 0.03, 0.0}; // this is used to set the probability limits used to
                                                                                                                    // generate the number of cards player will receive
                                                                                                                    // see [INITIALIZATION] method
            
            private readonly double[] _defaultCardAllocationPercentages = {0.93, 0.05, 0.02}; // this is used to set the probability limits used to
                                                                                                          // assign type of rarity per card
                                                                                                          // see GetCardsAllocatedPerRarity() method below

            
            
            private int _minScore;

            /// <summary>
            /// One generator feeds every draw, so the order in which rewards are computed decides
            /// which random values each one receives.
            /// </summary>
            private readonly System.Random _rnd;
            /// <summary>
            /// Rebuilt on every card computation, so its values change between calls. Only
            /// GetQuantityOfCards(double) reads it, at indexes 0 to 6.
            /// </summary>
            private int[] _quantityOfCardsPossibilities;


            /// <summary>
            /// Scales the coin exponent: a win ratio of 0.75 gives a power of 3.75.
            /// </summary>
            private const int MaxPower = 5;

            /// <summary>
            /// Random.Next excludes its upper bound, so the gold bonus is 150 to 299.
            /// </summary>
            private const int MinGoldBonus = 150;
            private const int MaxGoldBonus = 300;
            
            /// <summary>
            /// The starting card count, and also the seed value at index 0 of the possibilities
            /// table.
            /// </summary>
            private const int BaseCardQuantity = 5;


            public ChallengeRewardCalculator()
            {
                _rnd = new System.Random();
            }

            /// <summary>
            /// Returns a fixed reward: league 3, locker 8, 15 coins, no gems, 10 cards and 3 card
            /// types. Only the rarity split depends on the win ratio.
            /// </summary>
            public ChallengeReward GetBaseReward(MatchUp matchUp)
            {
                // With no game list the ratio falls back to 0.4. An empty list gives 0/0 in float,
                // which is NaN, and NaN fails the legendary threshold test.
                var winRatio = matchUp.Games != null ? (float) matchUp.Games.Count(game => game.WinnerParticipantId == AuthService.UserId) / matchUp.Games.Count : 0.4f;
                return new ChallengeReward
                {
                    LeagueIdOfBaseLocker = 3,
                    IdOfBaseLocker = 8,
                    QtyOfCoinsWon = 15,
                    QtyOfGemsWon = 0,
                    ChallengeRewardCards = new ChallengeRewardCards
                    {
                        AdditionalQtyOfCardAllocatedPerRarity = GetCardsAllocatedPerRarity(winRatio, 10, new RewardParameters
                        {
                            CardRarityAllocationProbabilities = _defaultCardAllocationPercentages.ToList(), LegendaryWinRatioThreshold = 0.9d
                        }),
                        AdditionalQtyOfCardsWon = 10,
                        AdditionalQtyOfCardTypesWon = 3,
                        OwnedCardTypes = Game.userInfo.GetPlayersOwned()
                    }
                };
            }

            /// <summary>
            /// Builds a match-up in which every listed game is a win for the current user, runs the
            /// parameterized reward path, and logs the card counts and the prize built by the
            /// reward manager.
            /// </summary>
            public void TestGetChallengeReward(int numberOfGames, int wins)
            {
                //so we need to create matchup with matchUpGames that have a winnerParticipantID
                
                var currentUserId = AuthService.UserId;
                // Only `wins` games are added, and NumberOfRounds is 1, so the ratio is wins /
                // numberOfGames. For example, 3 and 4 give 0.75.
                var matchUpGames = new List<MatchUpGame>();
                for (var i = 0; i < wins; i++)
                {
                    matchUpGames.Add(new MatchUpGame
                    {
                        WinnerParticipantId = currentUserId
                    });
                }
                // With ratio 0.75, EaseIn gives 1 − cos(0.75·π/2) ≈ 0.617. That yields floor(5 +
                // 45·0.617) = 32 coins, floor(50·0.617) = 30 cards, 1 to 3 card types and 0 gems.
                var reward = GetChallengeReward(new Challenge{GameMode = new GameMode
                {
                    NumberOfGames = numberOfGames, NumberOfRounds = 1
                }}, new MatchUp {Games = matchUpGames}, new RewardParameters
                {
                    MinCoins = 5, MaxCoins = 50, BaseLockerId = 8, BaseLockerLeagueId = 3, MinDiamonds = 0, MaxDiamonds = 0, MinCards = 0, MaxCards = 50, MinCardTypes = 1, MaxCardTypes = 4, CardRarityAllocationProbabilities = new List<double>{0.93, 0.05, 0.02}, // common / rare / epic
                    LegendaryWinRatioThreshold = 0.95d
                });
                Debug.LogError($"QTY CARDS: {reward.ChallengeRewardCards.AdditionalQtyOfCardsWon}\n QTY TYPES: {reward.ChallengeRewardCards.AdditionalQtyOfCardTypesWon}\n ");
                var count = 0;
                foreach (var qTy in reward.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity)
                {
                    Debug.LogError($"ADDITIONAL QTY ID: {count}, AMOUNT: {qTy}");
                    count++;
                    
                }
                
                // Passes every reward field unchanged to the reward manager, which builds the
                // actual locker prize.
                var prize = Game.rewardManager.GetRewardOfChallengePrize(reward.LeagueIdOfBaseLocker, reward.IdOfBaseLocker, reward.QtyOfCoinsWon, reward.QtyOfGemsWon, reward.ChallengeRewardCards.AdditionalQtyOfCardsWon,
                    reward.ChallengeRewardCards.AdditionalQtyOfCardTypesWon, reward.ChallengeRewardCards.AdditionalQtyOfCardAllocatedPerRarity, reward.ChallengeRewardCards.OwnedCardTypes);


                foreach (var card in prize.lockerReward.cards)
                {
                    Debug.LogError($"Card ID: {card.cardId} | quantity: {card.quantity} | rarity: {card.rarity} |  ");
                }

            }
            

            /// <summary>
            /// The game count is rounds times games per round, not the number of games in the list.
            /// The ratio can therefore exceed 1 when more games are listed, and the parameterized
            /// helpers clamp it to 1.
            /// </summary>
            public ChallengeReward GetChallengeReward(Challenge challenge, MatchUp matchUp, RewardParameters rewardParameters)
            {
                var numberOfGames = challenge.GameMode.NumberOfRounds * challenge.GameMode.NumberOfGames;
                
                var currentUserId = AuthService.UserId;
                var wins = matchUp.Games.Count(x => x.WinnerParticipantId == currentUserId);
                var winRatio = (double) wins / numberOfGames;
                Debug.Log($"CHALLENGE IS OVER >> You WON {wins} times out of a total {numberOfGames} games");
                
                return GetChallengeReward(winRatio, rewardParameters);
            }

            /// <summary>
            /// Coins and gems are pure functions of the ratio and parameters. Only the card step
            /// draws from _rnd.
            /// </summary>
            public ChallengeReward GetChallengeReward(double winRatio, RewardParameters rewardParameters)
            {
                var coins = GetCoins(winRatio, rewardParameters);
                var cardRewards = GetChallengeRewardCards(winRatio, rewardParameters);
                var gems = GetDiamonds(winRatio, rewardParameters);

                return new ChallengeReward
                {
                    LeagueIdOfBaseLocker = rewardParameters.BaseLockerLeagueId,
                    IdOfBaseLocker = rewardParameters.BaseLockerId,
                    QtyOfCoinsWon = coins,
                    QtyOfGemsWon = gems,
                    ChallengeRewardCards = cardRewards
                };
            }

            /// <summary>
            /// Same ratio as the overload above, but it also passes the raw win count on, because
            /// the coin and gem formulas of the table-based path need it.
            /// </summary>
            public ChallengeReward GetChallengeReward(Challenge challenge, MatchUp matchUp)
            {
                var numberOfGames = challenge.GameMode.NumberOfRounds * challenge.GameMode.NumberOfGames;

                var currentUserId = AuthService.UserId;
                var wins = matchUp.Games.Count(x => x.WinnerParticipantId == currentUserId);
                var winRatio = (double) wins / numberOfGames;
                Debug.Log($"CHALLENGE IS OVER >> You WON {wins} times out of a total {matchUp.Games.Count} games");
                return GetChallengeReward(challenge, wins, winRatio);
            }
            
            private ChallengeReward GetChallengeReward(Challenge challenge, int numberOfWins, double winRatio)
            {
                // Initializers run in order, so _rnd is drawn for league, then locker, coins, gems
                // and cards, in that order.
                return new ChallengeReward
                {
                    LeagueIdOfBaseLocker = GetLeagueIdOfReward(winRatio),
                    IdOfBaseLocker = GetLockerId(winRatio),
                    QtyOfCoinsWon = GetCoins(challenge, winRatio, numberOfWins),
                    QtyOfGemsWon = GetDiamonds(numberOfWins),
                    ChallengeRewardCards = GetChallengeRewardCards(winRatio)
                };
            }
            
            

            /// <summary>
            /// The table must be set up first, because GetQuantityOfCards(double) indexes
            /// _quantityOfCardsPossibilities. The number of card types is fixed at 3, and the split
            /// uses the default percentages with a 0.9 legendary threshold.
            /// </summary>
            private ChallengeRewardCards GetChallengeRewardCards(double winRatio)
            {
                SetupQuantityOfCardPossibilities();
                var quantityOfCards = GetQuantityOfCards(winRatio);

                return new ChallengeRewardCards
                {
                    AdditionalQtyOfCardsWon = quantityOfCards,
                    AdditionalQtyOfCardTypesWon = 3, 
                    AdditionalQtyOfCardAllocatedPerRarity = GetCardsAllocatedPerRarity(winRatio, quantityOfCards, new RewardParameters
                    {
                        CardRarityAllocationProbabilities = _defaultCardAllocationPercentages.ToList(),
                        LegendaryWinRatioThreshold = 0.9d
                    }),
                    OwnedCardTypes = Game.userInfo.GetPlayersOwned()
                };
            }

            

            private ChallengeRewardCards GetChallengeRewardCards(double winRatio, RewardParameters rewardParameters)
            {
                SetupQuantityOfCardPossibilities();
                var quantityOfCards = GetQuantityOfCards(winRatio, rewardParameters);
                // These are card-type bounds, not card counts. Zero or negative settings fall back
                // to 2 and 4, so the default draw is 2 or 3. If the min is above the max,
                // Random.Next throws.
                var minCards = rewardParameters.MinCardTypes > 0 ? rewardParameters.MinCardTypes : 2;
                var maxCards = rewardParameters.MaxCardTypes > 0 ? rewardParameters.MaxCardTypes : 4;
                
                return new ChallengeRewardCards
                {
                    AdditionalQtyOfCardsWon = quantityOfCards,
                    AdditionalQtyOfCardTypesWon = _rnd.Next(minCards, maxCards), 
                    AdditionalQtyOfCardAllocatedPerRarity = GetCardsAllocatedPerRarity(winRatio, quantityOfCards, rewardParameters),
                    OwnedCardTypes = Game.userInfo.GetPlayersOwned()
                };
            }
            
            /// <summary>
            /// Starts at 5 cards. A ratio of zero or below, or NaN, returns that base. Otherwise
            /// the ratio is matched against cutoffs 0, 0.05, 0.15, 0.30, 0.50, 0.90, 0.97 and about
            /// 1.0.
            /// </summary>
            private int GetQuantityOfCards(double winRatio)
            {
                var qty = BaseCardQuantity;
                if (!(winRatio > 0))
                {
                    return qty;
                }

                var tierQuantityCutOffs = GetProbabilityLowerLimits(_quantityOfCardsProbabilities);
                for (var i = 0; i < tierQuantityCutOffs.Length; i++)
                {
                    // Skips cutoffs below the ratio. Because the guard above rejects ratios ≤ 0,
                    // cutoff 0 never matches, so i − 1 is never −1.
                    if (!(tierQuantityCutOffs[i] >= winRatio))
                    {
                        continue;
                    }
                    Debug.Log($"winRation: {winRatio} Greater than probability LL:: {tierQuantityCutOffs[i]}");
                    Debug.Log($"Quantity assigned:: {_quantityOfCardsPossibilities[i - 1]}");
                    // For ratio 0.4, the first cutoff at or above it is 0.50 at i = 4, so entry 3
                    // is added. A ratio above the last cutoff matches nothing and keeps 5.
                    qty += _quantityOfCardsPossibilities[i - 1];
                    break;
                }

                return qty;
            }

            /// <summary>
            /// Ratios above 1 are clamped. The eased value is floored, so the maximum card count is
            /// reached only at a ratio of exactly 1.
            /// </summary>
            private static int GetQuantityOfCards(double winRatio, RewardParameters rewardParameters)
            {

                if (winRatio >= 1)
                {
                    winRatio = 1;
                }
                return Mathf.FloorToInt(Easing.EaseIn((float) winRatio, rewardParameters.MinCards, rewardParameters.MaxCards));
            }
            
            
            /// <summary>
            /// Returns one count per rarity type. The last slot holds the legendary card (0 or 1),
            /// and slot i holds the rounded share of entry i in CardRarityAllocationProbabilities.
            /// The list must be shorter than the array, or it overwrites the legendary slot or
            /// indexes past the end.
            /// </summary>
            private int[] GetCardsAllocatedPerRarity(double winRatio, int totalCards, RewardParameters rewardParameters)
            {
                var rarityAllocations = new int[Game.rewardManager.MaxNumOfRarityTypes];
                var qty = 0;
                
                
                //lets look at how to split the cards
                var above = Math.Abs(_rnd.NextDouble());
                // A uniform draw above 0.95 gives about a 5% legendary chance. Above the threshold
                // the check drops to 0.60, about 40%.
                var allocationCheck = 0.95d;

                // if the player won over the threshold of their games then they have a higher chance of getting a legendary card
                var legendThreshold = rewardParameters.LegendaryWinRatioThreshold > 0 ? rewardParameters.LegendaryWinRatioThreshold : 0.9d;
                if (winRatio > legendThreshold)
                {
                    allocationCheck -= 0.35;
                }
                if (above > allocationCheck)
                {
                    qty++;
                }
                else
                {
                    Debug.Log($"Player is NOT receiving a legendary card - even though they have a high challenge win ratio!!");
                }
                // Legendary goes in the last slot, after common, rare and epic.
                rarityAllocations[Game.rewardManager.MaxNumOfRarityTypes - 1] = qty;

                for (var i = 0; i < rewardParameters.CardRarityAllocationProbabilities.Count; i++)
                {
                    var perc = rewardParameters.CardRarityAllocationProbabilities[i];
                    if (perc <= 0)
                    {
                        Debug.LogWarning($"PERCENTAGE IS 0!!!!!");
                        continue;
                    }
                        
                    // Each share is rounded on its own, so the total can differ from totalCards.
                    // With 10 cards, 9.3 → 9, 0.5 → 1 and 0.2 → 0, plus a possible legendary, for
                    // 10 or 11 in all.
                    var number = Convert.ToInt32(Math.Round(totalCards * perc, MidpointRounding.AwayFromZero));
                    Debug.Log($"ALLOCATION AMOUNT {number}");
                    rarityAllocations[i] = number;
                }

                return rarityAllocations;
            }

            /// <summary>
            /// Fills one entry per quantity probability. Entry 0 is 5, and each later entry is
            /// drawn from [2p, 3p), where p is the previous entry. For example: 5, then 10–14, then
            /// about 20–41.
            /// </summary>
            private void SetupQuantityOfCardPossibilities()
            {
                //[INITIALIZATION]
                _quantityOfCardsPossibilities = new int[_quantityOfCardsProbabilities.Length]; //8 of these

                for (var i = 0; i < _quantityOfCardsPossibilities.Length; i++)
                {
                    if (i == 0)
                    {
                        _quantityOfCardsPossibilities[0] = BaseCardQuantity;
                        Debug.Log($"Quantity possible: {_quantityOfCardsPossibilities[i]}");
                        continue;
                    }

                    var quantityAssignmentRangeCutOff = _quantityOfCardsPossibilities[i - 1];
                    // The upper bound is exclusive, so a previous value of 12 yields 24 to 35.
                    _quantityOfCardsPossibilities[i] = _rnd.Next(quantityAssignmentRangeCutOff + quantityAssignmentRangeCutOff, 
                        quantityAssignmentRangeCutOff + quantityAssignmentRangeCutOff *2);
                    Debug.Log($"Quantity possible: {_quantityOfCardsPossibilities[i]}");
                }
            }

            /// <summary>
            /// Entry i is the sum of probabilities 0 to i − 1, so the last width is never added.
            /// For example, {0.4, 0.35, 0.2, 0.05} gives 0, 0.4, 0.75, 0.95. An empty list gives an
            /// empty array.
            /// </summary>
            private static double[] GetProbabilityLowerLimits(IList<double> probabilities)
            {
                var sums = new double[probabilities.Count];
                for (var i = 0; i < probabilities.Count; i++)
                {
                    if (i == 0)
                    {
                        sums[i] = 0d;
                        continue;
                    }

                    sums[i] = sums[i - 1] + probabilities[i - 1];
                }

                return sums;
            }

            /// <summary>
            /// A ratio of zero or below returns 0. Otherwise the draw lies in [r³, r). For r = 0.5
            /// that is [0.125, 0.5): a draw of 0.3 first meets cutoff 0.4 at i = 1, giving id 0,
            /// and 0.45 meets 0.75, giving id 1.
            /// </summary>
            private int GetLockerId(double winRatio)
            {
                var res = 0;
                if (!(winRatio > 0))
                {
                    return res;
                }

                // The cube keeps the draw's floor low for weak ratios and close to r for strong
                // ones. At r = 1 the range collapses to exactly 1, which passes every cutoff, so
                // the id is 3.
                var min = Math.Pow(winRatio, 3);
                var percentile = Math.Abs(_rnd.NextDouble() * (winRatio - min) + min);

                var lockerIdCutOffs = GetProbabilityLowerLimits(_lockerIdProbabilities);
                // Defaults to the top id, which is returned when every cutoff lies below the draw.
                res = lockerIdCutOffs.Length - 1;

                for (var i = 0; i < lockerIdCutOffs.Length; i++)
                {
                    if (!(lockerIdCutOffs[i] >= percentile))
                    {
                        continue;
                    }

                    // The id is one below the first cutoff at or above the draw. If no cutoff
                    // qualifies the result is the top id, and a draw of exactly 0 gives −1.
                    res = i - 1;
                    break;
                }


                return res;
            }

            /// <summary>
            /// Returns (wins + 1)^(5r) / (5r) + bonus, capped at the game mode's maximum. For 3
            /// wins at r = 0.75, 4^3.75 ≈ 181 and 181 / 3.75 ≈ 48.3, so a bonus of 200 gives 248.
            /// </summary>
            private int GetCoins(Challenge challenge, double winRatio, int numberOfWins)
            {
                var goldBonus = _rnd.Next(MinGoldBonus, MaxGoldBonus);
                // Zero wins gives the bonus alone, which also avoids a zero exponent and a divide
                // by zero.
                if (!(winRatio > 0))
                {
                    return goldBonus;
                }

                var powerMod = MaxPower * winRatio;
                var numOfGamesWon = numberOfWins + 1; //adding 1 so that we don't end up with a 0 if they lose all  and a power of 0
                // The factor is 1 / (5r) at any ratio.
                var inverseWinPower = 1 / (winRatio * MaxPower);
                var result = Math.Pow(numOfGamesWon, powerMod) * inverseWinPower + goldBonus;

                // A result at or above the cap returns the cap itself. Results below it are
                // rounded half away from zero.
                return result < challenge.GameMode.GetMaxGoldReward() ? Convert.ToInt32(Math.Round(result, MidpointRounding.AwayFromZero)) : challenge.GameMode.GetMaxGoldReward();
            }
            
            /// <summary>
            /// Coins grow slowly at low ratios and quickly near 1: r = 0.5 gives about 29% of the
            /// range. With 5 to 50 coins, that is floor(18.2) = 18.
            /// </summary>
            private static int GetCoins(double winRatio, RewardParameters rewardParameters)
            {
                if (winRatio >= 1)
                {
                    winRatio = 1;
                }
                return Mathf.FloorToInt(Easing.EaseIn((float) winRatio, rewardParameters.MinCoins, rewardParameters.MaxCoins));
            }

            /// <summary>
            /// The upper bound is exclusive: 0 or 1 wins always give 0 gems, and 4 wins give 0 to
            /// 3.
            /// </summary>
            private int GetDiamonds(int numberOfWins)
            {
                return _rnd.Next(0, numberOfWins);
            }
            
            /// <summary>
            /// When MinDiamonds and MaxDiamonds are both 0, as in the test parameters, this always
            /// returns 0.
            /// </summary>
            private static int GetDiamonds(double winRatio, RewardParameters rewardParameters)
            {
                if (winRatio >= 1)
                {
                    winRatio = 1;
                }
                return Mathf.FloorToInt(Easing.EaseIn((float) winRatio, rewardParameters.MinDiamonds, rewardParameters.MaxDiamonds));
            }

            /// <summary>
            /// Uses the same [r³, r) draw as GetLockerId, against the league cutoffs. For r = 0.5
            /// and a draw of 0.3, the first cutoff at or above it is 0.35 at i = 2, so the league
            /// is 1. If no cutoff reaches the draw, the result stays 0, unlike GetLockerId, which
            /// falls back to its top id.
            /// </summary>
            private int GetLeagueIdOfReward(double winRatio)
            {
                var res = 0;
                if (!(winRatio > 0))
                {
                    return res;
                }

                var min = Math.Pow(winRatio, 3);
                var percentile = Math.Abs(_rnd.NextDouble() * (winRatio - min) + min);
                
                var leagueCutOffs = GetProbabilityLowerLimits(_leagueProbabilities);
                
                for (var i = 0; i < leagueCutOffs.Length; i++)
                {
                    if (leagueCutOffs[i] < percentile)
                    {
                        continue;
                    }

                    res = i - 1;
                    break;
                }

                
                return res;
            }
            
            /// <summary>
            /// Return to league id, locker id, coins, and diamonds awarded
            /// 
            /// This struct doesn't take into account card bonuses. However, additional cards can be rewarded by adding an additional 
            /// card index to the locker reward coming from RewardController's GetLockerReward functions. Please be consistent with
            /// the sequence of your rewarded cards between here and RewardController.
            /// 
            /// I.E. Below we seperate QtyOfCardTypeWon from QtyOfCardsWon, however the RewardController combines these into one so
            /// it associates a single card of a given type to each card index
            /// </summary>
            public struct ChallengeReward
            {
                /// <summary>
                /// Comes from the league draw, from the parameters, or is fixed at 3, depending on
                /// which path built the reward.
                /// </summary>
                public int LeagueIdOfBaseLocker;
                public int IdOfBaseLocker;
                public int QtyOfCoinsWon;
                public int QtyOfGemsWon;
                public ChallengeRewardCards ChallengeRewardCards;
            }

            /// <summary>
            /// A value type that holds an array reference, so copies of it share the same rarity
            /// counts and owned-type arrays.
            /// </summary>
            public struct ChallengeRewardCards
            {
                /*
                             *   [AdditionalQtyOfCardsWon]: the total quantity of additional cards to be rewarded.
                             */
                public int AdditionalQtyOfCardsWon;

        /// <summary>
        /// Is 3 on the fixed and table-based paths, and a random value between the card-type bounds
        /// on the parameterized path.
        /// </summary>
        public int AdditionalQtyOfCardTypesWon;

                /*
                 *   [AdditionalQtyOfCardAllocatedPerRarity]: this array contains the quantity of additional cards to be rewarded per rarity type.
                 *  The order the cards rewarded are placed in the container is
                 * a) common then b) rare then c) epic and finally d) legendary
                 */
                public int[] AdditionalQtyOfCardAllocatedPerRarity;
                /// <summary>
                /// Captured from the user's owned players when the reward is built, and passed to
                /// the reward manager unchanged.
                /// </summary>
                public bool[] OwnedCardTypes;
            }
        }
    }
