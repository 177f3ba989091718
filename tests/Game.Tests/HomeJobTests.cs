using System;
using System.Linq;
using System.Reflection;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Setup shared by the home tests: a player who owns the home through the first quest, back home.</summary>
    static class HomeSetup
    {
        /// <summary>The first quest played (the agent's chat, the travel button, its goal's popup), then home by the travel button.</summary>
        public static GameSession OwnedHome()
        {
            var game = PlaySetup.PastTutorial();
            TasksSetup.TravelBy(game, "home_marker");
            return game;
        }

        /// <summary>The live option button (of the options canvas) for a furniture def, or the buy/place button.</summary>
        public static FurnitureOption Option(Func<FurnitureOption, bool> match)
        {
            return UnityEngine.Object.FindObjectsOfType<FurnitureOption>().Single(o => (bool)PlaySetup.GetField(o, "initialized") && match(o));
        }

        /// <summary>Taps the furniture task at its marker (or the placed item given), picks the def from its list, then taps the buy/place button.</summary>
        public static void BuyOrPlace(GameSession game, string furnitureId, GameObject placed = null)
        {
            if (placed != null)
                GameSession.Tap(placed);
            else
                game.Press(UnityEngine.Object.FindObjectsOfType<FurnitureClickable>().Single(c => !(c is FurnitureItem) && c.FurnitureDefs.Any(d => d.Id == furnitureId)), "OnClick");
            game.Run(30);
            game.Press(Option(o => PlaySetup.GetField(o, "furnitureDef") is FurnitureDef d && d.Id == furnitureId && ((gtUIText)PlaySetup.GetField(o, "optionText")).text == d.Name), "OnClick");
            game.Run(30);
            game.Press(Option(o => PlaySetup.GetField(o, "furnitureDef") is FurnitureDef d && d.Id == furnitureId && ((gtUIText)PlaySetup.GetField(o, "optionText")).text != d.Name), "OnClick");
            game.Run(30);
        }
    }

    /// <summary>Furniture: bought with cash in the home the first quest gave, placed at its marker, switched back by tapping the placed item.</summary>
    public class HomeFurniture
    {
        [Fact]
        public void BoughtItemsArePlacedAtTheirMarkerAndTappingThePlacedOneSwitchesBackFreeAndIsKept()
        {
            using (var game = HomeSetup.OwnedHome())
            {
                int exceptions = game.Exceptions;
                var furniture = game.Get<FurnitureManager>();
                var data = game.Get<Player>().Data;
                data.SetValue("cash", furniture.GetFurnitureDef("sofa_01").SoftCost + furniture.GetFurnitureDef("sofa_02").SoftCost);
                HomeSetup.BuyOrPlace(game, "sofa_01");
                HomeSetup.BuyOrPlace(game, "sofa_02");
                Assert.True(furniture.IsFurniturePlaced("sofa_02"));
                Assert.Equal(0, data.GetValue("cash"));

                HomeSetup.BuyOrPlace(game, "sofa_01", furniture.GetFurnitureObj("sofa_02"));
                Assert.True(furniture.IsFurniturePlaced("sofa_01"));
                Assert.False(furniture.IsFurniturePlaced("sofa_02"));
                Assert.Equal(0, data.GetValue("cash"));
                Assert.Equal(furniture.GetFurnitureDef("sofa_01").PlacementMarker, furniture.GetFurnitureObj("sofa_01").transform.parent.name);
                Assert.Equal(exceptions, game.Exceptions);

                game.PlayPastAutosave();
                game.Restart();
                Assert.Equal("home", game.Scene);
                Assert.True(game.Get<FurnitureManager>().IsFurniturePlaced("sofa_01"));
                Assert.True(game.Get<FurnitureManager>().GetFurnitureObj("sofa_01").activeSelf);
            }
        }

        [Fact]
        public void AnUnownedItemWithoutTheCashIsNotPlacedAndTheNotEnoughPopupShows()
        {
            using (var game = HomeSetup.OwnedHome())
            {
                int exceptions = game.Exceptions;
                var furniture = game.Get<FurnitureManager>();
                var data = game.Get<Player>().Data;
                data.SetValue("cash", furniture.GetFurnitureDef("sofa_01").SoftCost - 1);
                int cash = data.GetValue("cash");

                HomeSetup.BuyOrPlace(game, "sofa_01");
                Assert.False(furniture.IsFurniturePurchased("sofa_01"));
                Assert.Null(furniture.GetFurnitureObj("sofa_01"));
                Assert.Equal(cash, data.GetValue("cash"));
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<NotEnoughPopup>());
                Assert.Equal(exceptions, game.Exceptions);
            }
        }
    }

    /// <summary>Hunt and peck: the hidden item in a location pays its reward once, and its cooldown is kept in the save.</summary>
    public class HomeHuntPeck
    {
        /// <summary>A tap on the hunt item that the hunt placed at its marker (its click trigger).</summary>
        static void Tap(HuntPeck hunt)
        {
            var item = (Component)PlaySetup.GetField(hunt, "huntFlashScene");
            GameSession.Tap(item.gameObject);
        }

        [Fact]
        public void FindingTheHiddenItemPaysOnceAndTheCooldownIsSaved()
        {
            using (var game = PlaySetup.InLocation())
            {
                TasksSetup.TravelBy(game, "exit_marker");
                int exceptions = game.Exceptions;
                var hunt = UnityEngine.Object.FindObjectsOfType<HuntPeck>().Single(h => h.name == "hunt_coin");
                var def = (gtHuntPeckDef)PlaySetup.GetField(hunt, "def");
                Assert.NotNull(def);
                var data = game.Get<Player>().Data;
                int cash = data.GetValue("cash");

                Tap(hunt);
                TasksSetup.CollectDrops(game);
                int paid = data.GetValue("cash") - cash;
                Assert.InRange(paid, def.CashMin, def.CashMax);

                Tap(hunt); // found again before the cooldown: nothing
                TasksSetup.CollectDrops(game);
                Assert.Equal(cash + paid, data.GetValue("cash"));
                Assert.Equal(exceptions, game.Exceptions);

                game.PlayPastAutosave();
                game.Restart();
                Assert.Equal("downtown", game.Scene);
                game.Run(30);
                data = game.Get<Player>().Data;
                Assert.Equal(cash + paid, data.GetValue("cash"));
                Tap(UnityEngine.Object.FindObjectsOfType<HuntPeck>().Single(h => h.name == "hunt_coin"));
                TasksSetup.CollectDrops(game);
                Assert.Equal(cash + paid, data.GetValue("cash"));
            }
        }
    }

    /// <summary>Pets: a hungry (sad) pet is fed through its food bowl's feed option, which costs the option's price.</summary>
    public class HomePets
    {
        /// <summary>A home with the dog bought with gems at its pet task (the spend-gems alert accepted) and placed, gone hungry: its feed time has passed.</summary>
        static GameSession HungryDog()
        {
            var game = HomeSetup.OwnedHome();
            var furniture = game.Get<FurnitureManager>();
            game.Get<Player>().Data.SetValue("gems", furniture.GetFurnitureDef("dog_01").HardCost);
            // The pet task offers its one pet's buy option at once.
            game.Press(UnityEngine.Object.FindObjectsOfType<FurnitureClickable>().Single(c => c.FurnitureDefs.Any(d => d.Id == "dog_01")), "OnClick");
            game.Run(30);
            game.Press(HomeSetup.Option(o => PlaySetup.GetField(o, "furnitureDef") is FurnitureDef d && d.Id == "dog_01"), "OnClick");
            game.Run(30);
            game.Press<Alert>("HandlePositiveButtonPressed");
            game.Run(30);
            Assert.True(furniture.IsFurniturePlaced("dog_01"));
            furniture.PetHandler.PetFeedCooldowns["dog_01"] = (int)pellaNo.gtTime.SecondsSince1970() - 1;
            game.Run(5);
            return game;
        }

        /// <summary>Taps the food bowl and then its one option (a hungry pet is offered only feed); returns the feed option's data.</summary>
        static gtTaskOption Feed(GameSession game)
        {
            game.Press<FoodBowl>("OnClick");
            game.Run(30);
            game.Press(UnityEngine.Object.FindObjectsOfType<PetOption>().Single(), "OnClick");
            game.Run(30);
            return game.Get<TaskManager>().GetTaskById("dog_01").Definition.TaskOptions.Single(o => o.Text == "feed");
        }

        [Fact]
        public void FeedingAHungryPetMakesItHappyForItsCooldownAndIsKeptAfterARestart()
        {
            using (var game = HungryDog())
            {
                int exceptions = game.Exceptions;
                var pets = game.Get<FurnitureManager>().PetHandler;
                var vars = game.Get<VariableTable>();
                Assert.Contains("dog_01", pets.SadPets);
                Assert.Equal(0, vars.GetValue("dog_01_fed"));
                var data = game.Get<Player>().Data;
                data.SetValue("cash", 100);
                int cash = data.GetValue("cash");

                gtTaskOption feed = Feed(game);
                Assert.Equal(cash - TasksSetup.Cost(feed, "cash"), data.GetValue("cash"));
                Assert.DoesNotContain("dog_01", pets.SadPets);
                Assert.Equal(1, vars.GetValue("dog_01_fed"));
                Assert.True(pets.PetFeedCooldowns["dog_01"] > pellaNo.gtTime.SecondsSince1970());
                Assert.Equal(exceptions, game.Exceptions);

                game.PlayPastAutosave();
                game.Restart();
                pets = game.Get<FurnitureManager>().PetHandler;
                Assert.DoesNotContain("dog_01", pets.SadPets);
                Assert.True(pets.PetFeedCooldowns["dog_01"] > pellaNo.gtTime.SecondsSince1970());
            }
        }

        [Fact]
        public void WithoutTheFeedPriceThePetStaysHungry()
        {
            using (var game = HungryDog())
            {
                var pets = game.Get<FurnitureManager>().PetHandler;
                var data = game.Get<Player>().Data;
                data.SetValue("cash", 0);

                Feed(game);
                Assert.Equal(0, data.GetValue("cash"));
                Assert.Contains("dog_01", pets.SadPets);
                Assert.Equal(0, game.Get<VariableTable>().GetValue("dog_01_fed"));
                Assert.True(UnityEngine.Object.FindObjectOfType<NotEnoughPopup>() != null || UnityEngine.Object.FindObjectOfType<CVAPopup>() != null);
            }
        }
    }

    /// <summary>The owned homes the analytics report: the count the player data gives, one per home owned.</summary>
    public class HomeOwnedCount
    {
        [Fact]
        public void AnOwnedHomeListingSeveralLocationsIsCountedOnce()
        {
            using (var game = HomeSetup.OwnedHome())
            {
                // The home's row lists a second location, as a sheet from an asset bundle may.
                game.Get<HomeManager>().GetPlayerHomeData("home").LocationIds.Add("apartment");
                var userData = new System.Collections.Generic.Dictionary<string, object>();
                game.Get<AnalyticsManager>().AddPlayerData(userData);
                Assert.Equal(2, userData["home"]);
            }
        }
    }
}
