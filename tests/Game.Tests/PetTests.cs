/*
 * Exercises pet unlocking, the pet list, levelling, hidden-pet draws and challenge slots in two
 * ways. Some tests prepare a save with Session.Save, script a run over it with Session.Run, and
 * check the printed UI trees, the error text and the saved keys. Others drive the shared game
 * directly through PetManager, the window manager and Session.Print. Those direct tests work
 * inside a Kept scope, which snapshots progress, stars, coins, pet points, pets and slots when it
 * is built and puts them back on Dispose. NoStarsAndNoCoins must therefore run inside the scope,
 * after the snapshot, because it clears what Kept restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Pets (UIUnlockPet, UIPetList, UIBuyPetPosition, pets in a level). Stage pets are due from
    /// stage 10 and the pet list opens only from the challenge lobby (whose pet slots work from
    /// stage 40), which the host reaches when the goat's unlock opens it; the saves are prepared as
    /// in RiddleTests. Drawing a hidden pet (picked as the N-th of the same-named pet buttons) and
    /// the rules run in the shared game.
    /// </summary>
    [Collection("Game")]
    public class PetTests
    {
        // Bear and pirate owned, the goat due: its unlock opens the challenge lobby.
        static readonly string[] Lobby =
        {
            "click UIUnlockPet/Body/OKBtn", "frames 200", "click Pet1Btn", "frames 60",
        };

        /// <summary>
        /// The shared game from the "Game" collection; Session.Print drives it in the tests that do
        /// not start from a prepared save.
        /// </summary>
        readonly GameFixture m_game;

        public PetTests(GameFixture game)
        {
            m_game = game;
            // xUnit builds a new instance for every fact, so this runs before each test.
            Session.OnMap(game);
        }

        [Fact]
        public void StagePetDueOnTheMapIsUnlocked()
        {
            // Ten finished stages is where stage pets become due, so the goat's unlock window is
            // up on the map.
            var data = Session.Save(new[] { "FinishedStageCount=10", "StageAvailableCount=11" });
            // The tree is printed before OK is clicked, so the unlock window's level label and
            // item sprite are still in the output.
            var run = Session.Run(data, "tree UIUnlockPet", "click UIUnlockPet/Body/OKBtn", "frames 60");

            Assert.Contains("PetLevel (0,0) label=\"Lv 1 Goat\"", run.Output);
            Assert.Contains("UnlockitemImg (0,0) sprite=BlockBig1", run.Output);
            // MyPets is saved as id:level pairs; "1:1" means only pet 1 is owned, at level 1.
            Assert.Equal("1:1", HostRun.Saved(data, "MyPets"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void PetListDrawsOwnedLockedAndHiddenPetsApart()
        {
            // The extra line sets the string pref MyPets to pet 2 at level 1, and forty finished
            // stages make the lobby's pet slots work.
            var data = Session.Save(new[] { "FinishedStageCount=40", "StageAvailableCount=40", "PetPoint=150" }, "s\tMyPets\t2:1");
            // Lobby opens the challenge lobby; clicking a PetItem's level then opens the pet list,
            // whose list body is printed.
            var run = Session.Run(data, Lobby.Concat(new[] { "click PetItem(Clone)/PetLevel", "frames 60", "tree UIPetList/Body/List" }).ToArray());

            // The bear is owned, the pirate a stage pet still locked, the rest hidden pets.
            Assert.Contains("Pet(Clone) (0,-108) sprite=Block2", run.Output);
            // Cells sit on a 108-unit grid: a stage pet still locked shows a block sprite, and a
            // hidden pet has no sprite at all.
            Assert.Contains("Pet(Clone) (108,0) sprite=Block3_1", run.Output);
            Assert.Contains("Pet(Clone) (108,-108) sprite=None", run.Output);
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void PetIsLevelledWithPetPointsAndTooFewCoinsOpenTheStore()
        {
            // With no coins and 200 points, the bear (pet 2) can pay its first level-up from
            // points but not its second.
            var data = Session.Save(new[] { "FinishedStageCount=40", "StageAvailableCount=40", "Coins=0", "PetPoint=200" }, "s\tMyPets\t2:1,3:1");
            var run = Session.Run(data, Lobby.Concat(new[]
            {
                "click PetItem(Clone)/PetLevel", "frames 60", "tree UIPetList/Body/Info", "click LevelUpBtn", "frames 200",
                "tree UIPetList/Body/Info", "click LevelUpGoldBtn", "frames 60", "tree UIStore/Body/Other/CloseBtn", "tree UIPetList/Body/Info",
            }).ToArray());
            // Keeps only the output from the first ordinal match of Enough/LevelUpBtn onward; if
            // there is no match, IndexOf returns -1 and Substring throws.
            var levelled = run.Output.Substring(run.Output.IndexOf("Enough/LevelUpBtn", System.StringComparison.Ordinal));

            Assert.Contains("PetName (0,0) label=\"Bear\"", run.Output);
            // The 150 shown before levelling is the bear's level 1 to 2 price, which leaves 200 -
            // 150 = 50 points.
            Assert.Contains("PetPoint (0,0) label=\"150\"", run.Output);
            Assert.Contains("PetLevel (0,0) label=\"Lv 2\"", levelled);
            // 200 - 150 points are left, short of the 300 the next level needs: 2 coins a missing point.
            Assert.Contains("PetPoint1 (0,0) label=\"50\"", levelled);
            // 250 missing points at two coins each.
            Assert.Contains("GoldNum (0,0) label=\"500\"", levelled);
            // The store's close button after the cut shows that the gold button opened the store,
            // since 0 coins cannot pay 500.
            Assert.Contains("\nCloseBtn (0,0)", levelled);
            // The failed gold purchase must not raise the bear to level 3.
            Assert.DoesNotContain("Lv 3", levelled);
            // The bear's entry comes first in the save and is now at level 2.
            Assert.StartsWith("2:2,", HostRun.Saved(data, "MyPets"));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void PetSlotIsBoughtWithPetPointsAndOpensForTheChallenge()
        {
            // With 150 points and no coins, the second slot can be paid only with points.
            var data = Session.Save(new[] { "FinishedStageCount=40", "StageAvailableCount=40", "Coins=0", "PetPoint=150" }, "s\tMyPets\t2:1,3:1");
            var run = Session.Run(data, Lobby.Concat(new[]
            {
                "click CancelPetBtn", "frames 60", "click Pet2Btn", "frames 60", "tree UIBuyPetPosition", "click BuyPositionPetPointBtn",
                "frames 60", "tree UIBuyPetPosition", "click Pet2Btn", "frames 60", "tree PetPanel",
            }).ToArray());

            // The slot window offers 200 coins or 100 pet points.
            Assert.Contains("PositionGoldNum (0,0) label=\"200\"", run.Output);
            Assert.Contains("PositionPetPointNum (0,0) label=\"100\"", run.Output);
            // The 100-point purchase raises the saved slot count to 2.
            Assert.Equal("2", HostRun.Saved(data, "ChallengeTakePetCount"));
            // SelectPetBtn after the last "clicked" means the second click on Pet2Btn now picks a
            // pet instead of offering the slot again; with no "clicked" in the output, Substring
            // would throw.
            Assert.Contains("SelectPetBtn", run.Output.Substring(run.Output.LastIndexOf("clicked", System.StringComparison.Ordinal)));
            Assert.DoesNotContain("Exception", run.Errors);
        }

        [Fact]
        public void LevelUpCostsPetPointsThenTwoCoinsAMissingPointAndStopsAtLevelFive()
        {
            var pets = PetManager.Singleton;
            var user = LocalUser.Current;
            using (new Kept())
            {
                // Emptying the purse and points after the snapshot makes every cost below exact.
                Kept.NoStarsAndNoCoins();
                var pet = pets.UnlockNormalPet();
                var id = pet.petData.id;
                // levelUpPoint is indexed by the current level minus one: cost[0] pays 1 to 2,
                // cost[1] pays 2 to 3, and so on.
                var cost = pet.petData.levelUpPoint;
                int gold, point, basePoint;

                // Exactly the first price, so no coins are needed.
                pets.AddPetPoint(cost[0]);
                pets.GetLevelUpNeed(id, out gold, out point, out basePoint);
                // GetLevelUpNeed returns the coins to add, the points it would spend and the full
                // point price; when the points cover the price, the first is 0.
                Assert.Equal(new[] { 0, cost[0], cost[0] }, new[] { gold, point, basePoint });
                pets.LevelUp(id);
                Assert.Equal(2, pet.level);
                Assert.Equal(0, user.PetPoint);

                pets.AddPetPoint(10);
                pets.GetLevelUpNeed(id, out gold, out point, out basePoint);
                // With 10 points, the rest costs two coins a point; for example, were cost[1] 300,
                // the 290 missing points would cost 580 coins.
                Assert.Equal(new[] { (cost[1] - 10) * 2, 10, cost[1] }, new[] { gold, point, basePoint });
                pets.LevelUp(id);
                // With no coins the level-up does nothing: the level stays at 2 and the 10 points
                // stay unspent.
                Assert.Equal(2, pet.level);
                Assert.Equal(10, user.PetPoint);
                // Exactly the coins reported, so the next LevelUp leaves both the purse and the
                // points at zero.
                PaymentManager.GetInstance().AddCoins(gold, false);
                pets.LevelUp(id);
                Assert.Equal(3, pet.level);
                Assert.Equal(0, user.PetPoint);
                Assert.Equal(0, user.Coins);

                // Enough for levels 3 to 4 and 4 to 5, plus 5 extra; the third LevelUp runs at the
                // top level and must spend nothing.
                pets.AddPetPoint(cost[2] + cost[3] + 5);
                pets.LevelUp(id);
                pets.LevelUp(id);
                pets.LevelUp(id);
                // The 5 points left show that the call at the top level took none.
                Assert.Equal(PetManager.MAX_PET_LEVEL, pet.level);
                Assert.Equal(5, user.PetPoint);
                pets.GetLevelUpNeed(id, out gold, out point, out basePoint);
                // At the top level the need is reported as all zeros.
                Assert.Equal(new[] { 0, 0, 0 }, new[] { gold, point, basePoint });
            }
        }

        [Fact]
        public void HiddenPetIsDrawnFromThePetListAfterAnOwnedPetWasShown()
        {
            var pets = PetManager.Singleton;
            using (var kept = new Kept())
            {
                Kept.NoStarsAndNoCoins();
                // UnlockNormalPet can return null when no stage pet is due, so an already owned
                // pet is used instead.
                var owned = pets.UnlockNormalPet() ?? pets.MyPets.Values.First();
                // A copied key list, so pets added later do not change the snapshot.
                var before = pets.MyPets.Keys.ToList();
                pets.AddPetPoint(500);
                // As the challenge lobby opens it: on an owned pet.
                UIWindowManager.Singleton.CreateWindow<UIPetList>().SetShowPet(owned.petData.id);
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
                // Thirty frames let the list lay out before its buttons are clicked by name.
                m_game.Frames(30);
                // The list puts the three stage pets first (the first is "Pet", the others "Pet(Clone)"),
                // then owned hidden pets, then the others.
                var hidden = Session.Print(m_game, "click Pet(Clone) " + (3 + pets.MyPets.Values.Count(p => p.petData.weight > 0)),
                    "frames 10", "tree UIPetList/Body/Info", "click LevelUpBtn", "frames 100");
                // The drawn pet is the one owned now that was missing from the snapshot. Before
                // this, the click index picks the N-th "Pet(Clone)": clones 1 and 2 are stage pets
                // 2 and 3, the owned hidden pets follow, so 3 plus their count lands on the first
                // unowned hidden pet.
                var drawn = pets.MyPets.Values.FirstOrDefault(p => !before.Contains(p.petData.id));
                var shown = Session.Print(m_game, "tree UIPetList/Body/Info", "click UIPetList/Body/CancelBtn", "frames 30");

                Assert.Contains("PetName (0,0) label=\"Hidden pet\"", hidden);
                // A hidden pet's draw costs the whole 500 points just added, which is why none are
                // left afterwards.
                Assert.Contains("PetPoint (0,0) label=\"500\"", hidden);
                Assert.Equal(before.Count + 1, pets.MyPets.Count);
                Assert.NotNull(drawn);
                Assert.True(drawn.petData.weight > 0);
                Assert.Equal(1, drawn.level);
                // The level-up button on a hidden pet draws one; it does not raise the pet that
                // was shown first.
                Assert.Equal(1, owned.level);
                Assert.Equal(0, LocalUser.Current.PetPoint);
                Assert.Contains("PetName (0,0) label=\"" + drawn.petData.name + "\"", shown);
                Assert.Equal(0, kept.Exceptions);
            }
            // After the scope closes, the cancel click has left no pop-up window open.
            Assert.Null(LoginState.Instance.GetPopUpWindow());
        }

        [Fact]
        public void LevelUpRaisesThePetPaidForWhenAnotherIsPickedDuringItsAnimation()
        {
            var pets = PetManager.Singleton;
            using (var kept = new Kept())
            {
                Kept.NoStarsAndNoCoins();
                // Each pet is looked up first and unlocked only if it is not owned yet.
                var goat = pets.GetPetObj(PetEnum.Pet_Goat) ?? pets.UnlockNormalPet();
                var bear = pets.GetPetObj(PetEnum.Pet_Bear) ?? pets.UnlockNormalPet();
                pets.AddPetPoint(150);
                UIWindowManager.Singleton.CreateWindow<UIPetList>().SetShowPet(PetEnum.Pet_Goat);
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
                // The goat is first in the list, the bear second (the first "Pet(Clone)").
                Session.Print(m_game, "frames 30", "click LevelUpBtn", "frames 5", "click Pet(Clone)", "frames 100",
                    "click UIPetList/Body/CancelBtn", "frames 30");

                // The level-up was clicked on the goat; the bear was picked five frames later,
                // during the animation.
                Assert.Equal(2, goat.level);
                Assert.Equal(1, bear.level);
                // Fifty points left means exactly one level-up was paid, the goat's, and not a
                // second one for the bear.
                Assert.Equal(50, LocalUser.Current.PetPoint);
                Assert.Equal(0, kept.Exceptions);
            }
            Assert.Null(LoginState.Instance.GetPopUpWindow());
        }

        [Fact]
        public void HiddenPetBoughtWithCoinsIsPaidOnceWhenTappedAgainDuringItsAnimation()
        {
            var pets = PetManager.Singleton;
            using (var kept = new Kept())
            {
                Kept.NoStarsAndNoCoins();
                // UnlockNormalPet can return null, so an owned pet is used instead.
                var owned = pets.UnlockNormalPet() ?? pets.MyPets.Values.First();
                int count = pets.MyPets.Count;
                // 2000 coins pays for two draws, so spending only 1000 proves the second tap was
                // ignored.
                PaymentManager.GetInstance().AddCoins(2000, false);
                UIWindowManager.Singleton.CreateWindow<UIPetList>().SetShowPet(owned.petData.id);
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
                // With no pet points a hidden pet costs 1000 coins (two a missing point).
                Session.Print(m_game, "frames 30", "click Pet(Clone) " + (3 + pets.MyPets.Values.Count(p => p.petData.weight > 0)),
                    "frames 10", "click LevelUpGoldBtn", "frames 5", "click LevelUpGoldBtn", "frames 100",
                    "click UIPetList/Body/CancelBtn", "frames 30");

                // Two taps during the animation still add exactly one pet.
                Assert.Equal(count + 1, pets.MyPets.Count);
                // 2000 - 1000: one payment.
                Assert.Equal(1000, LocalUser.Current.Coins);
                Assert.Equal(0, kept.Exceptions);
            }
            Assert.Null(LoginState.Instance.GetPopUpWindow());
        }

        [Fact]
        public void BuyPetPositionSpendsThePetPointsShownAndOpensTheSlotOnlyWhenPaid()
        {
            var user = LocalUser.Current;
            using (var kept = new Kept())
            {
                Kept.NoStarsAndNoCoins();
                // The slot count before buying, compared below.
                int slots = user.ChallengeTakePetCount;
                PetManager.Singleton.AddPetPoint(150);
                UIWindowManager.Singleton.CreateWindow<UIBuyPetPosition>().BuyPosition(1);
                // Printed before the points change, so the price shown is the one taken while
                // enough points were held.
                var shown = Session.Print(m_game, "frames 30", "tree UIBuyPetPosition");
                // The points drop below the price while the window is up: nothing is spent or opened.
                PetManager.Singleton.UsePetPoint(60);
                Session.Print(m_game, "click BuyPositionPetPointBtn", "frames 10");
                // 150 - 60 = 90 points, and the click took nothing.
                Assert.Equal(90, user.PetPoint);
                Assert.Equal(slots, user.ChallengeTakePetCount);
                // The refused purchase leaves the window open for another try.
                Assert.True(UIWindowManager.Singleton.IsVisible<UIBuyPetPosition>());

                // Back to 150 points, enough for the 100-point price.
                PetManager.Singleton.AddPetPoint(60);
                Session.Print(m_game, "click BuyPositionPetPointBtn", "frames 30");
                Assert.Contains("PositionPetPointNum (0,0) label=\"100\"", shown);
                // 150 - 100 = 50 points left, and one more slot.
                Assert.Equal(50, user.PetPoint);
                Assert.Equal(slots + 1, user.ChallengeTakePetCount);
                Assert.Equal(0, kept.Exceptions);
            }
            Assert.Null(LoginState.Instance.GetPopUpWindow());
        }

        [Fact]
        public void OwnedPetLinkedToAColourAddsItsSkillToThatColoursScore()
        {
            var pets = PetManager.Singleton;
            using (new Kept())
            {
                // Every hidden pet is drawn once, never one already owned, then none is left.
                int hidden = pets.PetsList.Count(p => p.weight > 0 && pets.GetPetObj(p.id) == null);
                // Exactly as many draws as there are unowned hidden pets; each draw returns a pet
                // object whose data is kept.
                var drawn = Enumerable.Range(0, hidden).Select(i => pets.DrawHidenPet().petData).ToList();
                // Once every hidden pet is owned, a further draw returns null.
                Assert.Null(pets.DrawHidenPet());
                // No duplicates among the draws.
                Assert.Equal(hidden, drawn.Distinct().Count());
                Assert.All(drawn, p => Assert.True(p.weight > 0));

                // The purple anole adds its skill's share (10 % at level 1, 20 % at level 2).
                Assert.Equal(55, pets.AddPetScore(TBlockColor.Purple, 50));
                // Exactly the anole's first price, so the level-up is paid from points alone.
                pets.AddPetPoint(pets.GetPetData(PetEnum.Pet_Anole1).levelUpPoint[0]);
                pets.LevelUp(PetEnum.Pet_Anole1);
                Assert.Equal(60, pets.AddPetScore(TBlockColor.Purple, 50));
                // Red is linked to no pet; outside a challenge the goat in a slot does not charge.
                var goat = pets.GetPetObj(PetEnum.Pet_Goat) ?? pets.UnlockNormalPet();
                // Writes the goat into the first challenge slot; Kept puts the old slot contents
                // back.
                pets.PetsUsedInChallenge[0] = goat.petData.id;
                pets.LoadPetsForGame();
                Assert.Equal(50, pets.AddPetScore(TBlockColor.Red, 50));
                // Outside a challenge the slotted goat collects no power.
                Assert.Equal(0, goat.collectPower);
                // Unloads the game pets loaded above, so none stay loaded after the test.
                pets.UnLoadPetsForGame();
            }
        }
    }

    /// <summary>
    /// Keeps the shared game's progress, stars, purse, pet points, pets and slots, and puts them
    /// back when disposed (through the game's own calls where it has them).
    /// </summary>
    internal sealed class Kept : IDisposable
    {
        /// <summary>
        /// Field initialisers run when new Kept() is evaluated, so each of these captures the state
        /// at that moment.
        /// </summary>
        readonly int m_exceptions = Engine.ExceptionCount;
        readonly int m_finished = LocalUser.Current.FinishedStageCount;
        readonly int m_coins = LocalUser.Current.Coins;
        readonly int m_petPoint = LocalUser.Current.PetPoint;
        readonly int m_slots = LocalUser.Current.ChallengeTakePetCount;
        readonly TAppFlow m_flow = GlobalVars.CurAppFlow;
        /// <summary>
        /// Copies of the four live star arrays, in the order Stars returns them.
        /// </summary>
        readonly int[][] m_stars;
        /// <summary>
        /// Only the pets' levels are kept; the pet objects themselves stay in MyPets.
        /// </summary>
        readonly Dictionary<PetEnum, int> m_pets;
        /// <summary>
        /// A copied list, so later writes into the slots do not change it.
        /// </summary>
        readonly List<PetEnum> m_used = PetManager.Singleton.PetsUsedInChallenge.ToList();

        public Kept()
        {
            // Clone copies each array, because Stars returns the arrays the user object holds, and
            // NoStarsAndNoCoins clears those in place.
            m_stars = Stars().Select(p => (int[])p.Clone()).ToArray();
            // Levels keyed by pet id; Dispose removes pets not in this map and resets the level of
            // every pet in it.
            m_pets = PetManager.Singleton.MyPets.ToDictionary(p => p.Key, p => p.Value.level);
        }

        /// <summary>The exceptions the game has met since.</summary>
        public int Exceptions
        {
            // Counts only the exceptions raised since this scope was built.
            get { return Engine.ExceptionCount - m_exceptions; }
        }

        static int[][] Stars()
        {
            var user = LocalUser.Current;
            // The order must match the one Dispose uses to index m_stars.
            return new[] { user.StageStars, user.RiddleStars, user.RiddleScores, user.RiddleProgress };
        }

        /// <summary>No stars at all, no coins and no pet points, for tests that count them.</summary>
        public static void NoStarsAndNoCoins()
        {
            foreach (var stars in Stars())
            {
                // Clears the user's arrays in place rather than replacing them.
                Array.Clear(stars, 0, stars.Length);
            }
            // Recomputes the star totals from the cleared arrays.
            LocalUser.Current.SumStars();
            // Coins and points are emptied through the game's own calls, not by setting the
            // fields.
            PaymentManager.GetInstance().ConsumeCoins(LocalUser.Current.Coins);
            PetManager.Singleton.UsePetPoint(LocalUser.Current.PetPoint);
        }

        public void Dispose()
        {
            var user = LocalUser.Current;
            // Restores progress first, then the stars.
            user.FinishedStageCount = m_finished;
            var stars = Stars();
            for (int i = 0; i < stars.Length; i++)
            {
                // Copies back into the same arrays, so references the game already holds see the
                // restored values.
                Array.Copy(m_stars[i], stars[i], stars[i].Length);
            }
            // The restored arrays are also written to the saved data.
            DB.SetIntArray("StageStars", user.StageStars);
            DB.SetIntArray("RiddleStars", user.RiddleStars);
            DB.SetIntArray("RiddleScores", user.RiddleScores);
            DB.SetIntArray("RiddleProgress", user.RiddleProgress);
            user.SumStars();
            // Each call gets the difference in its own direction: one of the pair gets the change
            // and the other its negation, and with the purse unchanged both get zero.
            PaymentManager.GetInstance().AddCoins(m_coins - user.Coins, false);
            PaymentManager.GetInstance().ConsumeCoins(user.Coins - m_coins);
            // The same pairing as for coins, applied to pet points.
            PetManager.Singleton.AddPetPoint(m_petPoint - user.PetPoint);
            PetManager.Singleton.UsePetPoint(user.PetPoint - m_petPoint);
            // The slot count is restored in memory and in the saved data.
            user.ChallengeTakePetCount = m_slots;
            DB.SetInt("ChallengeTakePetCount", m_slots);
            var pets = PetManager.Singleton;
            // Copied to a list first, because removing from MyPets while enumerating it would
            // throw.
            foreach (var id in pets.MyPets.Keys.Where(p => !m_pets.ContainsKey(p)).ToList())
            {
                pets.MyPets.Remove(id);
            }
            foreach (var pet in m_pets)
            {
                // Every pet in the snapshot must still be in MyPets, or this indexer throws.
                pets.MyPets[pet.Key].level = pet.Value;
            }
            // Only the slots that existed at the snapshot are written back.
            for (int i = 0; i < m_used.Count; i++)
            {
                pets.PetsUsedInChallenge[i] = m_used[i];
            }
            // Saves the restored pets through PetManager.
            pets.Save();
            GlobalVars.CurAppFlow = m_flow;
        }
    }
}
