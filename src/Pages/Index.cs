/*
 * Home page that loads all game data once and offers load, save, cloud and reset buttons, plus
 * debug tools when debugMode is set. OnInitializedAsync reads the SaveGameExists flag, fetches
 * Kongregate credentials through JavaScript, loads every data manager over HTTP on the first
 * visit, and tries a PlayFab login. Local saves are encrypted strings stored under "eSave".
 * LoadDataFromString decrypts one, splits it on '#' into numbered segments, and hands each segment
 * to its owner. An auto-save timer saves every minute and sends a cloud copy every few saves. It
 * starts on load, or at once when no local save exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Diagnostics;
using Blazored.LocalStorage;
using System.Net.Http;

namespace Quepland.Pages
{
    [Layout(typeof(Quepland.Shared.MainLayout))]
    [Route("/")]
    public class Index : ComponentBase, IDisposable
    {
        public string pudding = "Not set.";
        public string encrypt = "This is a whole string, with many things to test! 1234, 50, 100";
        /// <summary>
        /// In debug mode this shows the first segment of the last loaded save.
        /// </summary>
        public string testString = "";
        /// <summary>
        /// Local saves are encrypted and decrypted through this instance, in SaveDataEncrypted via
        /// GameState and in LoadDataFromString.
        /// </summary>
        private SimpleAES Encryptor = new SimpleAES();
        [Inject] private ILocalStorageService asyncLocalStorage { get; set; }
        [Inject] private ISyncLocalStorageService localStorage { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private MessageManager MessageManager { get; set; }
        [Inject] private GameState GameState { get; set; }
        [Inject] private HttpClient Http { get; set; }
        private bool safeToLoadGame = false;

        /// <summary>
        /// Read from local storage in OnInitializedAsync and copied to GameState.saveGameExists.
        /// </summary>
        private bool saveGameExists;
        private bool loadBegun;
        private bool userWantsGameReset;

        /// <summary>
        /// Set by SaveData. Once it is true, the active Load Game button gives way to a disabled
        /// one.
        /// </summary>
        private bool gameHasBeenSaved;
        private bool gameIsRendered;

        #region Debug
        /// <summary>
        /// Starts false and nothing in this class sets it, so the debug tools render only if this
        /// initial value is changed.
        /// </summary>
        private bool debugMode = false;

        private int itemID;
        private int amount;

        private string skill;
        private int skillLevel;

        private ElementReference simpleList;
        #endregion

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h1>Hello, Welcome to Quepland!</h1>\r\n\r\n");

            // Until OnInitializedAsync sets safeToLoad, only the loading notice shows.
            if (GameState.safeToLoad)
            {
                if (debugMode)
                {
                    __builder.AddContent(1, testString);

                    __builder.AddContent(2, "        ");
                    __builder.OpenElement(3, "p");
                    __builder.OpenElement(4, "button");
                    __builder.AddAttribute(5, "class", "btn btn-primary");
                    __builder.AddAttribute(6, "onclick", new Action(() => {
                        DebugAll99s();
                    }));
                    __builder.AddContent(7, "Max Account");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(8, "\r\n        ");
                    __builder.OpenElement(9, "p");
                    __builder.OpenElement(10, "button");
                    __builder.AddAttribute(11, "class", "btn btn-primary");
                    __builder.AddAttribute(12, "onclick", new Action(() => {
                        DebugUnlockAllFollowers();
                    }));
                    __builder.AddContent(13, "Unlock Followers");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(14, "\r\n        ");
                    __builder.OpenElement(15, "p");
                    __builder.OpenElement(16, "button");
                    __builder.AddAttribute(17, "class", "btn btn-primary");
                    __builder.AddAttribute(18, "onclick", new Action(() => {
                        DebugGetMoney();
                    }));
                    __builder.AddContent(19, "Gain Money");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(20, "\r\n        ");
                    __builder.OpenElement(21, "p");
                    __builder.OpenElement(22, "button");
                    __builder.AddAttribute(23, "class", "btn btn-primary");
                    __builder.AddAttribute(24, "onclick", new Action(() => {
                        DebugOneOfEveryItem();
                    }));
                    __builder.AddContent(25, "Get All Items");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(26, "\r\n        ");
                    __builder.OpenElement(27, "p");
                    __builder.OpenElement(28, "button");
                    __builder.AddAttribute(29, "class", "btn btn-primary");
                    __builder.AddAttribute(30, "onclick", new Action(() => {
                        DebugGainStrengthLevel();
                    }));
                    __builder.AddContent(31, "Gain Strength Level");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(32, "\r\n        ");
                    __builder.OpenElement(33, "p");
                    __builder.OpenElement(34, "button");
                    __builder.AddAttribute(35, "class", "btn btn-primary");
                    __builder.AddAttribute(36, "onclick", new Action(() => {
                        SaveDataEncrypted();
                    }));
                    __builder.AddContent(37, "Save Encrypted");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n        ");
                    __builder.OpenElement(39, "p");
                    __builder.OpenElement(40, "button");
                    __builder.AddAttribute(41, "class", "btn btn-primary");
                    __builder.AddAttribute(42, "onclick", new Action(() => {
                        LoadDataEncrypted();
                    }));
                    __builder.AddContent(43, "Load Encrypted");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(44, "\r\n        ");
                    __builder.OpenElement(45, "p");
                    __builder.OpenElement(46, "button");
                    __builder.AddAttribute(47, "class", "btn btn-primary");
                    __builder.AddAttribute(48, "onclick", new Action(() => {
                        AddRoomToHouse();
                    }));
                    __builder.AddContent(49, "Add Test Room To House");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(50, "\r\n        ");
                    __builder.OpenElement(51, "p");
                    __builder.OpenElement(52, "button");
                    __builder.AddAttribute(53, "class", "btn btn-primary");
                    __builder.AddAttribute(54, "onclick", new Action(() => {
                        DebugUnlockAllAreas();
                    }));
                    __builder.AddContent(55, "Unlock All Areas");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(56, "\r\n        ");
                    __builder.OpenElement(57, "p");
                    __builder.AddContent(58, "Item ID:");
                    __builder.OpenElement(59, "input");
                    __builder.AddAttribute(60, "type", "number");
                    __builder.AddAttribute(61, "value", BindConverter.FormatValue(itemID));
                    // Number inputs bind on change through CreateBinder. Their values feed GetItem
                    // and DebugSetLevel.
                    __builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, (int __value) => itemID = __value, itemID));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(63, "\r\n        ");
                    __builder.OpenElement(64, "p");
                    __builder.AddContent(65, "Amount:");
                    __builder.OpenElement(66, "input");
                    __builder.AddAttribute(67, "type", "number");
                    __builder.AddAttribute(68, "value", BindConverter.FormatValue(amount));
                    __builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, (int __value) => amount = __value, amount));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(70, "\r\n        ");
                    __builder.OpenElement(71, "p");
                    __builder.OpenElement(72, "button");
                    __builder.AddAttribute(73, "class", "btn btn-primary");
                    __builder.AddAttribute(74, "onclick", new Action(() => {
                        GetItem();
                    }));
                    __builder.AddContent(75, "Get Item");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(76, "\r\n        ");
                    __builder.OpenElement(77, "p");
                    __builder.AddContent(78, "Skill:");
                    __builder.OpenElement(79, "input");
                    __builder.AddAttribute(80, "type", "text");
                    __builder.AddAttribute(81, "value", BindConverter.FormatValue(skill));
                    __builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, (string __value) => skill = __value, skill));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(83, "\r\n        ");
                    __builder.OpenElement(84, "p");
                    __builder.AddContent(85, "Level:");
                    __builder.OpenElement(86, "input");
                    __builder.AddAttribute(87, "type", "number");
                    __builder.AddAttribute(88, "value", BindConverter.FormatValue(skillLevel));
                    __builder.AddAttribute(89, "onchange", EventCallback.Factory.CreateBinder(this, (int __value) => skillLevel = __value, skillLevel));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(90, "\r\n        ");
                    __builder.OpenElement(91, "p");
                    __builder.OpenElement(92, "button");
                    __builder.AddAttribute(93, "class", "btn btn-primary");
                    __builder.AddAttribute(94, "onclick", new Action(() => {
                        // The typed name must match a SkillName exactly, because GetSkill returns
                        // null for any other name.
                        DebugSetLevel(skill, skillLevel);
                    }));
                    __builder.AddContent(95, "Set Skill To Level");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(96, "\r\n");
                    __builder.AddContent(97, "        ");
                    __builder.OpenElement(98, "ul");
                    __builder.AddAttribute(99, "id", "simpleList");
                    __builder.AddAttribute(100, "class", "list-group");
                    __builder.AddElementReferenceCapture(101, (__value) => { simpleList = __value; });
                    __builder.AddMarkupContent(102, "\r\n            ");
                    __builder.AddMarkupContent(103, "<li class=\"list-group-item\">This is <a href=\"http://SortableJS.github.io/Sortable/\">Sortable</a></li>\r\n            ");
                    __builder.AddMarkupContent(104, "<li class=\"list-group-item\">It works with Bootstrap...</li>\r\n            ");
                    __builder.AddMarkupContent(105, "<li class=\"list-group-item\">...out of the box.</li>\r\n            ");
                    __builder.AddMarkupContent(106, "<li class=\"list-group-item\">It has support for touch devices.</li>\r\n            ");
                    __builder.AddMarkupContent(107, "<li class=\"list-group-item\">Just drag some elements around.</li>\r\n        ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(108, "\r\n");
                }

                // Load Game is active only when a local save exists and nothing has been loaded or
                // saved this session. Otherwise a disabled copy shows beside the start hint.
                if (!GameState.saveDataLoaded && (saveGameExists && !gameHasBeenSaved) && !loadBegun)
                {
                    __builder.AddContent(109, "        ");
                    __builder.OpenElement(110, "p");
                    __builder.OpenElement(111, "button");
                    __builder.AddAttribute(112, "class", "btn btn-primary");
                    __builder.AddAttribute(113, "onclick", new Action(() => {
                        LoadData();
                    }));
                    __builder.AddContent(114, "Load Game");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(115, "\r\n");
                }
                else
                {
                    __builder.AddContent(116, "        ");
                    __builder.AddMarkupContent(117, "<p>Click the bank on your left to begin your journey. You\'ll find an axe to start off.</p>\r\n        ");
                    __builder.OpenElement(118, "p");
                    __builder.OpenElement(119, "button");
                    __builder.AddAttribute(120, "class", "btn btn-primary");
                    __builder.AddAttribute(121, "disabled", true);
                    __builder.AddAttribute(122, "onclick", new Action(() => {
                        LoadData();
                    }));
                    __builder.AddContent(123, "Load Game");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(124, "\r\n");
                }

                // Cloud loading is offered only after a successful PlayFab login.
                if (Program.playfabManager.IsConnected)
                {
                    __builder.AddContent(125, "        ");
                    __builder.OpenElement(126, "p");
                    __builder.OpenElement(127, "button");
                    __builder.AddAttribute(128, "class", "btn btn-primary");
                    __builder.AddAttribute(129, "onclick", new Action(() => {
                        LoadDataFromCloud();
                    }));
                    __builder.AddContent(130, "Load From Cloud");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(131, "\r\n");
                }

                // Saving is enabled when there is no local save or one has been loaded. As a
                // result, an existing save cannot be overwritten before it has been loaded.
                if (!GameState.saveGameExists || GameState.saveDataLoaded)
                {
                    __builder.AddContent(132, "        ");
                    __builder.OpenElement(133, "p");
                    __builder.OpenElement(134, "button");
                    __builder.AddAttribute(135, "class", "btn btn-primary");
                    __builder.AddAttribute(136, "onclick", new Action(() => {
                        SaveData();
                    }));
                    __builder.AddContent(137, "Save Game");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(138, "\r\n");

                    if (Program.playfabManager.IsConnected)
                    {
                        __builder.AddContent(139, "            ");
                        __builder.OpenElement(140, "p");
                        __builder.OpenElement(141, "button");
                        __builder.AddAttribute(142, "class", "btn btn-primary");
                        __builder.AddAttribute(143, "onclick", new Action(() => {
                            SaveCloudManually();
                        }));
                        __builder.AddContent(144, "Save Game To Cloud");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(145, "\r\n");
                    }
                }
                else
                {
                    __builder.AddContent(146, "        ");
                    __builder.OpenElement(147, "p");
                    __builder.OpenElement(148, "button");
                    __builder.AddAttribute(149, "class", "btn btn-primary");
                    __builder.AddAttribute(150, "disabled", true);
                    __builder.AddAttribute(151, "onclick", new Action(() => {
                        SaveData();
                    }));
                    __builder.AddContent(152, "Save Game");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(153, "\r\n");

                    if (Program.playfabManager.IsConnected)
                    {
                        __builder.AddContent(154, "            ");
                        __builder.OpenElement(155, "p");
                        __builder.OpenElement(156, "button");
                        __builder.AddAttribute(157, "class", "btn btn-primary");
                        __builder.AddAttribute(158, "disabled", true);
                        __builder.AddAttribute(159, "onclick", new Action(() => {
                            SaveCloudManually();
                        }));
                        __builder.AddContent(160, "Save Game To Cloud");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(161, "\r\n");
                    }
                }

                __builder.AddMarkupContent(162, "    <br>\r\n    <br>\r\n");

                // Reset takes two clicks. The first only sets userWantsGameReset, which swaps in
                // the confirming button.
                if (userWantsGameReset)
                {
                    __builder.AddContent(163, "        ");
                    __builder.OpenElement(164, "p");
                    __builder.OpenElement(165, "button");
                    __builder.AddAttribute(166, "class", "btn btn-primary");
                    __builder.AddAttribute(167, "onclick", new Action(() => {
                        ResetGame();
                    }));
                    __builder.AddContent(168, "Are you sure?");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(169, "\r\n");
                }
                else
                {
                    __builder.AddContent(170, "        ");
                    __builder.OpenElement(171, "p");
                    __builder.OpenElement(172, "button");
                    __builder.AddAttribute(173, "class", "btn btn-primary");
                    __builder.AddAttribute(174, "onclick", new Action(() => {
                        AskForReset();
                    }));
                    __builder.AddContent(175, "Reset Game");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(176, "\r\n");
                }
            }
            else
            {
                __builder.AddContent(177, "    ");
                __builder.AddMarkupContent(178, "<p>More Loading...</p>\r\n    ");
                __builder.AddMarkupContent(179, "<p>If you see this for more than a few seconds, you might have to enable third party cookies in your browser settings.</p>\r\n");
            }
        }

        public void AddRoomToHouse()
        {
            // Adds the room with ID 0 from the room manager.
            GameState.GetPlayer().house.AddRoom(Program.roomManager.GetRoomByID(0));
        }

        public void GetItem()
        {
            // Adds to the bank, not the inventory, using the bound itemID and amount.
            GameState.GetPlayerBank().GetInventory().AddMultipleOfItem(Program.itemDatabase.GetItemByID(itemID), amount);
        }

        async void UpdateHighScores()
        {
            // If PlayFab is not connected and no Kongregate user ID is known, it only fetches
            // credentials again and skips the scores. If a user ID is known, it sends the scores
            // even without PlayFab.
            if (!Program.playfabManager.IsConnected)
                if (GameState.userID == null || GameState.userID == "") { ConnectToKongregate(); return; }

            // Sends the unboosted total level and the kill count to the page's kongregateFunctions
            // JavaScript.
            await JSRuntime.InvokeAsync<object>("kongregateFunctions.updateTotalLevelScore", GameState.GetPlayer().GetTotalLevel());
            await JSRuntime.InvokeAsync<object>("kongregateFunctions.updateTotalKills", GameState.totalKills);
        }

        public void GoToDebugArea()
        {
            Program.areaManager.GetAreaByID(68).IsUnlocked = true;
        }

        public async void LoadDataFromCloud()
        {
            string loadedSaveData = await Program.playfabManager.LoadData();
           
            // Encrypting first means the single decryption in LoadDataFromString returns this text
            // unchanged. The cloud copy is therefore parsed as stored. Cloud saves come from
            // GetSaveStringEncrypted without the final true argument used for local saves.
            loadedSaveData = Encryptor.EncryptToString(loadedSaveData);
            LoadDataFromString(loadedSaveData);
        }

        #region Debug Calls

        public void DebugUnlockAllFollowers()
        {
            foreach (var follower in Program.followerManager.GetFollowers())
            {
                follower.IsUnlocked = true;
            }
        }

        public void DebugUnlockAllAreas()
        {
            Program.areaManager.UnlockAllAreas();
            StateHasChanged();
            GameState.UpdateState();
        }

        public void DebugGainStrengthLevel()
        {
            // Gives the difference between the threshold for the current Strength level and the
            // experience held. With no food boost or pet multiplier, that reaches the next level
            // exactly.
            GameState.GetPlayer().GainExperience("Strength", Extensions.GetExperienceRequired(GameState.GetPlayer().GetLevel("Strength")) - GameState.GetPlayer().GetSkill("Strength").SkillExperience);
            
            GameState.UpdateState();
            StateHasChanged();
        }

        public void DebugSetLevel(string skill, int level)
        {
            // Experience is left as it is. If it already exceeds the thresholds above the new
            // level, the next gain raises the level again.
            GameState.GetPlayer().GetSkill(skill).SetSkillLevel(level);
        }

        public void DebugOneOfEveryItem()
        {
            GameState.GetPlayerBank().GetInventory().AddOneOfMultipleItemsUnlimited(Program.itemDatabase.GetAllItems());
        }

        public void DebugAll99s()
        {
            foreach (var skill in GameState.GetPlayer().GetSkills())
            {
                // Each skill gets 15,000,000 experience through GainExperience, so pet shares and
                // level-up messages still apply.
                GameState.GetPlayer().GainExperience(skill.SkillName, 15000000L);
            }
        }

        public void DebugGetMoney()
        {
            // Adds 100000 gold to the bank through the unlimited add.
            GameState.GetPlayerBank().GetInventory().AddMultipleOfItemUnlimited(Program.itemDatabase.GetGold(), 100000);
        }
        #endregion

        private void AskForReset()
        {
            userWantsGameReset = true;
        }

        private void ResetGame()
        {
            MessageManager.AddMessage("Save Game Reset. Please reload the page to avoid errors.");
            // Clears all local storage, including SaveGameExists and eSave. It then stops
            // auto-saving so the cleared state is not written back. The game in memory stays until
            // the page reloads.
            localStorage.Clear();
            if (GameState.autoSaveTimer != null)
            {
                GameState.autoSaveTimer.Dispose();
                GameState.autoSaveTimer = null;
            }
            StateHasChanged();
        }

        private void SaveDataEncrypted()
        {
            // SaveGameExists is the flag OnInitializedAsync reads on the next visit.
            localStorage.SetItem("SaveGameExists", true);
            localStorage.SetItem("eSave", GetSaveDataString());
            // High scores are updated after every local save, including each auto-save.
            UpdateHighScores();
        }

        private string LoadDataEncrypted()
        {
            // Reads the stored save and applies it. The empty return value carries nothing.
            LoadDataFromString(localStorage.GetItem<string>("eSave"));
            GameState.UpdateState();
            StateHasChanged();
            return "";
        }

        private void SaveData()
        {
            // Polls every 5 ms while safeToSave is false. StopGathering in BaitFishingMenu sets it
            // back to true.
            while (!GameState.safeToSave) { Thread.Sleep(5); }

            SaveDataEncrypted();
            MessageManager.AddMessage("Your game has been saved.");
            // These flags mark the session as saved and loaded, which switches the Load Game
            // button off and keeps Save Game enabled.
            gameHasBeenSaved = true;
            GameState.saveDataLoaded = true;
            GameState.saveGameExists = true;

            GC.Collect();
        }

        public void SaveCloudManually()
        {
            // Uses the same credential check as UpdateHighScores. It sends the save only when
            // PlayFab is connected.
            if (!Program.playfabManager.IsConnected)
                if (GameState.userID == null || GameState.userID == "") { ConnectToKongregate(); return; }

            if (Program.playfabManager.IsConnected)
                Program.playfabManager.Save(GameState.GetSaveStringEncrypted(Program.areaManager, Program.followerManager, Program.npcManager, Program.buildingManager, Program.battleManager));
        }

        public string GetSaveDataString()
        {
            return GameState.GetSaveStringEncrypted(Program.areaManager, Program.followerManager, Program.npcManager, Program.buildingManager, Program.battleManager, true);
        }

        private void LoadDataFromString(string data)
        {
            string loadedSaveData;

            // Throws when the text is not Base64 or was not produced by SimpleAES.
            loadedSaveData = Encryptor.DecryptString(data);

            // Segments 0 to 8 are bank items, skills, inventory, areas, followers, HP, active
            // follower, recipes and equipped IDs, and each must be present. Segments from 9 onward
            // are read only when they exist, so a save with fewer segments still loads.
            string[] saveSegments = loadedSaveData.Split('#');

            testString = saveSegments[0];

            Dictionary<GameItem, int> tempItems = Extensions.GetItemDicFromString(saveSegments[0], Program.itemDatabase);
            List<Skill> skills = Extensions.GetSkillsFromString(saveSegments[1]);
            Dictionary<GameItem, int> tempPlayerItems = Extensions.GetItemDicFromString(saveSegments[2], Program.itemDatabase);

            // Items are parsed against the loaded item database before being given to the bank and
            // the inventory.
            GameState.GetPlayerBank().GetInventory().LoadItems(tempItems);
            GameState.GetPlayer().SetSkills(skills);
            GameState.GetPlayerInventory().LoadItems(tempPlayerItems);

            Program.areaManager.LoadSaveData(saveSegments[3]);
            Program.followerManager.LoadSaveData(saveSegments[4]);

            int tempHP;
            // HP that does not parse falls back to full MaxHP, computed from the HP level just
            // loaded.
            if (int.TryParse(saveSegments[5], out tempHP))
                GameState.GetPlayer().CurrentHP = tempHP;
            else
                GameState.GetPlayer().CurrentHP = GameState.GetPlayer().MaxHP;

            int tempFollowerID;
            // A follower segment that does not parse leaves the current follower unchanged.
            if (int.TryParse(saveSegments[6], out tempFollowerID))
                GameState.GetPlayer().activeFollower = Program.followerManager.GetFollowerByID(tempFollowerID);

            List<string> recipeIDStrings = saveSegments[7].Split('/').ToList();

            GameState.GetPlayer().LoadRecipes(recipeIDStrings);

            string[] idList = saveSegments[8].Split('/');

            List<int> equipIDList = new List<int>();

            foreach (var id in idList)
            {
                int idTemp = -1;
                // Skips entries that are not numbers, such as the empty entry after a trailing
                // '/'.
                if(int.TryParse(id, out idTemp))
                {
                    equipIDList.Add(idTemp);
                }
            }

            // With no IDs, the equipment present before loading is kept, because EquipItems, which
            // first unequips everything, is not called.
            if (equipIDList != null && equipIDList.Count > 0)
                GameState.GetPlayer().EquipItems(equipIDList);

            if (saveSegments.Length > 9 && saveSegments[9] != null)
            {
                // A comma list of split view, compact bank view, and then, each read only when
                // present: expensive-item threshold, total kills, pet shop unlocked, auto-buy
                // sushi supplies, total coins earned and total deaths. The first two values must
                // be present.
                var viewStrings = saveSegments[9].Split(',');
                GameState.isSplitView = (bool.Parse(viewStrings[0]));
                GameState.compactBankView = (bool.Parse(viewStrings[1]));
          
                if (viewStrings.Length > 2 && viewStrings[2] != null)
                {
                    GameState.expensiveItemThreshold = Int32.Parse(viewStrings[2]);
                }

                if (viewStrings.Length > 3 && viewStrings[3] != null)
                {
                    GameState.totalKills = Int32.Parse(viewStrings[3]);
                }

                if (viewStrings.Length > 4 && viewStrings[4] != null)
                {
                    GameState.PetShopUnlocked = bool.Parse(viewStrings[4]);
                }

                if (viewStrings.Length > 5 && viewStrings[5] != null)
                {
                    GameState.autoBuySushiSupplies = bool.Parse(viewStrings[5]);
                }

                if (viewStrings.Length > 6 && viewStrings[6] != null)
                {
                    GameState.totalCoinsEarned = Int64.Parse(viewStrings[6]);
                }

                if (viewStrings.Length > 7 && viewStrings[7] != null)
                {
                    GameState.totalDeaths = Int32.Parse(viewStrings[7]);
                }
            }

            if (saveSegments.Length > 10 && saveSegments[10] != null)
            {
                Program.npcManager.LoadNPCData(saveSegments[10]);
            }

            if (saveSegments.Length > 11 && saveSegments[11] != null)
            {
                // Stored as "rice,seaweed".
                GameState.sushiHouseRice = Int32.Parse(saveSegments[11].Split(',')[0]);
                GameState.sushiHouseSeaweed = Int32.Parse(saveSegments[11].Split(',')[1]);
            }
         
            if (saveSegments.Length > 12 && saveSegments[12] != null)
            {
                // Entries take the form "id,salt" and are joined by '/'. Empty entries are
                // skipped. Each salt value is written to the building with that ID.
                var buildings = saveSegments[12].Split('/');
                foreach (var building in buildings)
                {
                    if(building.Length > 0)
                    {
                        var tempID = Int32.Parse(building.Split(',')[0]);
                        var tempSalt = Int32.Parse(building.Split(',')[1]);
                        Program.buildingManager.GetBuildingByID(tempID).Salt = tempSalt;

                    }
                }
                
            }

            if (saveSegments.Length > 13 && saveSegments[13] != null)
            {
                // Buildings are joined by '@', each as "id>slot_slot...". The building's tannery
                // slots are cleared and rebuilt from its non-empty slot strings.
                var buildings = saveSegments[13].Split('@');
                foreach (var building in buildings)
                {
                    if (building.Length > 0)
                    {
                        var tempID = Int32.Parse(building.Split('>')[0]);
                        var currentBuilding = Program.buildingManager.GetBuildingByID(tempID);
                        var tempSlotStrings = building.Split('>')[1].Split('_');
                        currentBuilding.TanneryItems.Clear();

                        foreach (var slot in tempSlotStrings)
                        {
                            if (slot.Length > 0)
                            {
                                TanningSlot tempSlot = new TanningSlot();
                                tempSlot.SetDataFromString(slot);
                                currentBuilding.TanneryItems.Add(tempSlot);
                            }
                        }
                    }
                }
            }

            bool tempIsHunting;
       
            // Stored as "isHunting,areaID,start,end". A hunt is restored through
            // huntingManager.LoadHunt only when the first value parses as true.
            if(saveSegments.Length > 14 && saveSegments[14] != null && bool.TryParse(saveSegments[14].Split(',')[0], out tempIsHunting))
            {
                if (tempIsHunting)
                {
                    GameState.isHunting = true;
                    GameState.huntingAreaID = Int32.Parse(saveSegments[14].Split(',')[1]);
                    GameState.huntingStartTime = DateTime.Parse(saveSegments[14].Split(',')[2]);
                    GameState.huntingEndTime = DateTime.Parse(saveSegments[14].Split(',')[3]);

                    Program.huntingManager.LoadHunt(GameState.huntingStartTime, GameState.huntingEndTime);
                }
            }

            // Segments 15 to 18 hold bank tabs, pets, the data for LoadKC, and dojo data. Each is
            // passed whole to its loader.
            if (saveSegments.Length > 15 && saveSegments[15] != null)
            {
                GameState.GetPlayerBank().LoadTabsFromString(saveSegments[15]);
            }

            if (saveSegments.Length > 16 && saveSegments[16] != null)
            {
                // Pets are found in the pet manager's list, so this needs LoadPets from
                // OnInitializedAsync to have run.
                GameState.GetPlayer().LoadPetsFromString(saveSegments[16]);
            }

            if (saveSegments.Length > 17 && saveSegments[17] != null)
            {
                GameState.LoadKC(saveSegments[17]);
            }

            if (saveSegments.Length > 18 && saveSegments[18] != null)
            {
                Program.battleManager.LoadDojoSaveData(saveSegments[18]);
            }

            MessageManager.AddMessage("Save game loaded.");

            Console.WriteLine(GameState.isHunting + ", " + GameState.CanLeave() + ", " + GameState.huntingAreaID);

            // Marks the save as loaded, which enables Save Game and hides the active Load Game
            // button.
            GameState.saveDataLoaded = true;
            GameState.UpdateState();

            StateHasChanged();
        }

        async void LoadData()
        {
            // Loads the local save, then replaces any running auto-save timer, so only one timer
            // saves.
            LoadDataEncrypted();
            GameState.saveDataLoaded = true;

            if (GameState.autoSaveTimer != null)
            {
                GameState.autoSaveTimer.Dispose();
                GameState.autoSaveTimer = null;
            }

            // Saves locally every 60 s, starting after the first 60 s. A failure is reported in
            // red and the timer keeps running. Each tick adds to saveToPlayFab. When the count
            // passes saveToPlayFabEvery, a cloud copy is sent, with a login first if needed, and
            // the count resets. Example: with saveToPlayFabEvery 4, the cloud gets a copy on the
            // fifth tick.
            GameState.autoSaveTimer = new Timer(_ =>
            {
                try
                {
                    SaveData();
                }
                catch
                {
                    MessageManager.AddMessage("Failed to auto save. Please make a local backup before closing the game.", "red");
                }
    
                GameState.saveToPlayFab++;

                if (GameState.saveToPlayFab > GameState.saveToPlayFabEvery)
                {
                    if (!Program.playfabManager.IsConnected)
                    {
                        ConnectToCloudAndSave();
                    }
                    else if (Program.playfabManager.IsConnected)
                        Program.playfabManager.Save(GameState.GetSaveStringEncrypted(Program.areaManager, Program.followerManager, Program.npcManager, Program.buildingManager, Program.battleManager));
                    GameState.saveToPlayFab = 0;
                }
            }, null, 60000, 60000);

            GameState.UpdateState();
            StateHasChanged();
        }

        async Task ConnectToCloudAndSave()
        {
            // Fetches fresh Kongregate credentials, logs into PlayFab with them, then sends the
            // cloud save.
            await ConnectToKongregate();
            await Program.playfabManager.TryLogin(GameState.userID, GameState.token);
            Program.playfabManager.Save(GameState.GetSaveStringEncrypted(Program.areaManager, Program.followerManager, Program.npcManager, Program.buildingManager, Program.battleManager));
        }

        protected override void OnInitialized()
        {
            // Subscribes before the async initialization so that state changes during loading
            // redraw the page.
            GameState.StateChanged += OnGameStateChanged;
            GameState.UpdateState();
            StateHasChanged();
        }

        protected async override Task OnInitializedAsync()
        {
            // Reads the flag that SaveDataEncrypted sets.
            saveGameExists = await asyncLocalStorage.GetItemAsync<bool>("SaveGameExists");
            // GameState receives the JavaScript runtime here, before any loading that might use
            // it.
            GameState.JSRuntime = JSRuntime;
            await ConnectToKongregate();

            GameState.saveGameExists = saveGameExists;

            // The first initialization loads everything and sets gameDataLoaded. Later
            // initializations of this page find it set and only set safeToLoad.
            if (!GameState.gameDataLoaded)
            {
                // Load these items here so that message manager and dispatcher can be passed down the chain
                Program.gatherManager.SetGameState(GameState);
                Program.huntingManager.SetGameState(GameState);

                GameState.LoadPlayerData(Http);
                // The item database loads first. The bank contents parsed below are looked up in
                // it, and monster loading is handed it too.
                await Program.itemDatabase.LoadItems(Http);
                await Program.areaManager.LoadAreas(Http);
                await Program.buildingManager.LoadBuildings(Http);
                await Program.followerManager.LoadFollowers(Http);
                await Program.npcManager.LoadNPCs(Http);
                await Program.battleManager.LoadMonsters(Http, GameState, MessageManager, Program.itemDatabase, JSRuntime);
                await Program.roomManager.LoadRooms(Http);
                await Program.furnitureManager.LoadFurniture(Http);
                // Pets must be loaded before a save is read, because LoadPetsFromString looks them
                // up here.
                await Program.petManager.LoadPets(Http);

                GameState.GetPlayer().SetMessageManager(MessageManager);
                // A new game starts with 50 HP. Loading a save replaces this value.
                GameState.GetPlayer().CurrentHP = 50;

                // Set up the banks and set data
                GameState.GetPlayerBank().AddItemsToCurrentTab(Program.itemDatabase.GetAllItemIDs());
                // Bank contents come from data/bank.txt in the same item format as saves, parsed
                // against the item database.
                GameState.GetPlayerBank().GetInventory().isBank = true;
                GameState.GetPlayerBank().GetInventory().LoadItems(Extensions.GetItemDicFromString(await Http.GetStringAsync("data/bank.txt"), Program.itemDatabase));
                GameState.LoadMonsters(Program.battleManager.GetAllMonsters());
             
                GameState.gameDataLoaded = true;
                // safeToLoad switches the render from the loading notice to the buttons.
                GameState.safeToLoad = true;
            }
            else
            {
                GameState.safeToLoad = true;
            }

            // With no local save, auto-saving starts at once, with the same timer LoadData
            // creates. This way a new player's progress is saved from the start.
            if (!saveGameExists)
            {
                if (GameState.autoSaveTimer != null)
                {
                    GameState.autoSaveTimer.Dispose();
                    GameState.autoSaveTimer = null;
                }

                GameState.autoSaveTimer = new Timer(_ =>
                {
                    try
                    {
                        SaveData();
                    }
                    catch
                    {
                        MessageManager.AddMessage("Failed to auto save. Please make a local backup before closing the game.", "red");
                    }

                    GameState.saveToPlayFab++;

                    if (GameState.saveToPlayFab > GameState.saveToPlayFabEvery)
                    {
                        if (!Program.playfabManager.IsConnected)
                        {
                            ConnectToCloudAndSave();
                        }
                        else if (Program.playfabManager.IsConnected)
                            Program.playfabManager.Save(GameState.GetSaveStringEncrypted(Program.areaManager, Program.followerManager, Program.npcManager, Program.buildingManager, Program.battleManager));
                        GameState.saveToPlayFab = 0;
                    }
                }, null, 60000, 60000);
            }

            // A failed PlayFab login is caught and logged, so the page still finishes initializing
            // and renders.
            try
            {
                await Program.playfabManager.TryLogin(GameState.userID, GameState.token);
                GameState.UpdateState();
                StateHasChanged();
            } catch
            {
                Console.WriteLine("Couldn't connect to Playfab.");
            }

            GameState.UpdateState();
            StateHasChanged();
        }

        async Task ConnectToKongregate()
        {
            try
            {
                // If either JavaScript call fails, both values become empty strings.
                // UpdateHighScores and SaveCloudManually treat an empty user ID as not signed in.
                GameState.userID = await JSRuntime.InvokeAsync<string>("kongregateFunctions.getUserID");
                GameState.token = await JSRuntime.InvokeAsync<string>("kongregateFunctions.getToken");
            }
            catch
            {
                GameState.userID = "";
                GameState.token = "";
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            safeToLoadGame = true;
        }

        void IDisposable.Dispose()
        {
            GameState.StateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(object sender, EventArgs e)
        {
            StateHasChanged();
        }
    }
}
