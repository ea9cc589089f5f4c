/*
 * Renders a fixed page of dated update notes at the /OldUpdates route inside the main layout, plus
 * one button that calls into the browser's JavaScript to fetch a username. BuildRenderTree emits a
 * long run of raw-HTML markup frames and then a paragraph holding that button. Every frame is
 * built from literals, so each render produces the same tree apart from a fresh click delegate.
 * Clicking the button runs ShowUsername, which awaits the JS interop call and hands the result to
 * MessageManager as text. OnInitialized subscribes to GameState.StateChanged so that any
 * game-state change re-renders the page, and Dispose removes that subscription when the component
 * leaves the render tree.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Net.Http;

namespace Quepland.Pages
{
    /// <summary>
    /// The router reads both attributes from the assembly. Route maps the relative path /OldUpdates
    /// to this component, and the router matches paths case-insensitively. Layout makes the router
    /// render MainLayout and place this page's output wherever that layout renders its Body.
    /// </summary>
    [Layout(typeof(Quepland.Shared.MainLayout))]
    [Route("/OldUpdates")]
    public class OldUpdates : ComponentBase, IDisposable
    {
        /// <summary>
        /// Called by the renderer on every render: once after OnInitialized, and again after each
        /// StateHasChanged. The sequence numbers run from 0 to 191 and are all literals, so a given
        /// call keeps the same number on every render. The diff can then match each frame with its
        /// previous copy. The 187 markup frames come out identical, so only the button's onclick
        /// delegate differs between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // AddMarkupContent inserts its string as raw HTML rather than encoded text, so the
            // tags here become real h1, h2 and p elements. The trailing carriage-return and
            // newline pairs become whitespace text nodes, which HTML collapses, so they have no
            // visible effect.
            builder.AddMarkupContent(0, "<h1>Old Updates</h1>\r\n\r\n\r\n");
            // Each dated block is one h2 markup frame followed by one markup frame per paragraph.
            // Blocks appear newest first, and each block's last paragraph ends with an extra line
            // break before the next heading.
            builder.AddMarkupContent(1, "<h2>6/30/2019</h2>\r\n");
            builder.AddMarkupContent(2, "<p>Fixed a bug that caused some buttons to not render properly.</p>\r\n");
            builder.AddMarkupContent(3, "<p>Fixed a bug that made it impossible to see all the areas if your screen was too small.</p>\r\n");
            builder.AddMarkupContent(4, "<p>Made the follower menu available everywhere.</p>\r\n");
            builder.AddMarkupContent(5, "<p>The game now tells you how much of an item you have stored in the bank with each follower trip.</p>\r\n");
            builder.AddMarkupContent(6, "<p>I'll be going on vacation tomorrow from the 1st to the 5th, so there won't be any updates while I'm gone, but I will be working on the next content update so that will hopefully be out not too long after I come back!</p>\r\n\r\n\r\n");
            builder.AddMarkupContent(7, "<h2>6/29/2019</h2>\r\n");
            builder.AddMarkupContent(8, "<p>Fixed some typos.</p>\r\n");
            builder.AddMarkupContent(9, "<p>Fixed a bug where some arrows were only creatable by using the metal tip rather than the arrow shaft.</p>\r\n");
            builder.AddMarkupContent(10, "<p>Fixed a bug where losing a boost while mining would prevent players from ever stopping.</p>\r\n");
            builder.AddMarkupContent(11, "<p>Combat has been changed slightly. Strengths and weaknesses play slightly less of an effect on damage, monsters weak to something now block using 1/3 armor instead of none, and base strength plays less into the calculation for damage overall.</p>\r\n");
            builder.AddMarkupContent(12, "<p>If you find combat to be too difficult or nerfed too hard, please let me know. I'm open to finding a good middleground.</p>\r\n\r\n");
            builder.AddMarkupContent(13, "<h2>6/28/2019</h2>\r\n");
            builder.AddMarkupContent(14, "<p>Old updates logs have been moved to a different page to make this page far less long.</p>\r\n");
            builder.AddMarkupContent(15, "<p>Pigeon jerky now can be properly removed from the tannery.</p>\r\n");
            builder.AddMarkupContent(16, "<p>Autosmithing has been completely reworked! Just select a bar type and an item you would like to make. Let me know how it works for you.</p>\r\n");
            builder.AddMarkupContent(17, "<p>The UI has been updated again! Let me know how this works for you, it might be a little less usable on very small screens, I'm not sure though.</p>\r\n");
            builder.AddMarkupContent(18, "<p>The game now remembers your withdraw X value at the bank.</p>\r\n");
            builder.AddMarkupContent(19, "<p>Archery now affects your hunting slightly. Every 10 levels increases your minimum catch by 1. It may become more intertwined in the future, but for now let me know how it works for you.</p>\r\n");
            builder.AddMarkupContent(20, "<p>Totem pole droprates have been slightly nerfed.</p>\r\n");
            builder.AddMarkupContent(21, "<p>Fixed a bug that checked for the wrong level when selecting an item while autosmithing.</p>\r\n\r\n");
            builder.AddMarkupContent(22, "<h2>6/27/2019</h2>\r\n");
            builder.AddMarkupContent(23, "<p>Save imports and exports now work correctly with stored salt, seaweed, and rice.</p>\r\n");
            builder.AddMarkupContent(24, "<p>The game no longer breaks when leaving the sushi shop while making sushi.</p>\r\n");
            builder.AddMarkupContent(25, "<p>Hunting now works offline! When you return the only area accessible to you should be the place you were hunting. Let me know how it works for you!</p>\r\n");
            builder.AddMarkupContent(26, "<p>You can now hunt Big Moose, which have a unique drop of Big Moose Antlers. You can add them to a Moose Hat to look cooler!</p>\r\n");
            builder.AddMarkupContent(27, "<p>Creating stackable items with a full inventory no longer makes you lose the materials but not get the item.</p>\r\n");
            builder.AddMarkupContent(28, "<p>Maybe some hunting bugs have been fixed.</p>\r\n");
            // This paragraph's markup contains an anchor element. Because it goes in through
            // AddMarkupContent, the anchor renders as a working link that opens in a new browsing
            // context, not as escaped text.
            builder.AddMarkupContent(29, "<p>I have created a Patreon page. A few people have mentioned they would like a way to support me, and until I get the Kongregate API working this will be the only way. Thank you to anyone who feels like donating! <a href=\"https://www.patreon.com/examplecreator\" target=\"_blank\">Patreon</a></p>\r\n\r\n");
            builder.AddMarkupContent(30, "<h2>6/26/2019</h2>\r\n");
            builder.AddMarkupContent(31, "<p>Fixed a bug that prevented withdrawing some kinds of meat from the tannery.</p>\r\n");
            builder.AddMarkupContent(32, "<p>Fixed a bug that let players withdraw jerky even if they didn't have inventory space for it.</p>\r\n");
            builder.AddMarkupContent(33, "<p>Fixed a bug that stopped players from gaining experience from harpoon fishing.</p>\r\n");
            builder.AddMarkupContent(34, "<p>Maybe fixed scrolling propagation issues? I can't test it until it's actually live. Hopefully this doesn't break everything.</p>\r\n");
            builder.AddMarkupContent(35, "<p>Experience gain from leathermaking and jerky making has been fixed to proper amounts.</p>\r\n");
            builder.AddMarkupContent(36, "<p>Deftness now applies a slight damage boost to archery.</p>\r\n");
            builder.AddMarkupContent(37, "<p>The skeletons in the graveyard are now strong to swords. I'm still on the fence about this change, so please let me know what you think!</p>\r\n\r\n");
            builder.AddMarkupContent(38, "<h2>6/25/2019</h2>\r\n");
            builder.AddMarkupContent(39, "<p>Fixed a bug that made locked items deposit in the bank and stay in your inventory at the same time.</p>\r\n");
            builder.AddMarkupContent(40, "<p>Players can now equip and use items that are locked.</p>\r\n");
            builder.AddMarkupContent(41, "<p>Shopkeepers will no longer take your money and not give you an item if you don't have the inventory space. The main perpetrator has been sacked and will not be seen around these parts again.</p>\r\n");
            builder.AddMarkupContent(42, "<p>The way totems work has been entirely changed.</p>\r\n");
            builder.AddMarkupContent(43, "<p>Strength and Deftness training at the gym are now 2.5x more effective.</p>\r\n");
            builder.AddMarkupContent(44, "<p>Another fishing exp/hr nerf.</p>\r\n");
            builder.AddMarkupContent(45, "<p>A new area has been added to the game! A mysterious traveller heading towards Tsu City has some interesting information for you!</p>\r\n");
            builder.AddMarkupContent(46, "<p>Harpoon fishing is now possible with two new fishing items. They grant a small experience bonus when used.</p>\r\n");
            builder.AddMarkupContent(47, "<p>The new harpoon fishing area has a drop table with new fishing gear you can wear to increase your fishing experience gains.</p>\r\n");
            builder.AddMarkupContent(48, "<p>The sushi shop Amante is now available to create sushi from! Just deposit your rice and seaweed there and you can do full inventories of sushi rolls while idling!</p>\r\n");
            builder.AddMarkupContent(49, "<p>Soul Goods sells a variety of curiosities, including salt, which is required for tanning, and a yoga mat, which lets you train HP in the yoga garden in Tsu City.</p>\r\n");
            builder.AddMarkupContent(50, "<p>Tammy's Tannery is now accessible! Leave your meats and hides there for a few hours with some salt, and you'll recieve leather in return!</p>\r\n");
            builder.AddMarkupContent(51, "<p>Leatherworking can now be accomplished with leatherworking tools and leather. Leather items require multiple amounts of leather to be created, but provide armor and sometime damage boosts.</p>\r\n");
            builder.AddMarkupContent(52, "<p>A new battle area is available in the graveyard near Tammy's Tannery. These monsters have very high HP and deal a high amount of damage, but with armor you can recieve some great drops from them.</p>\r\n");
            builder.AddMarkupContent(53, "<p>The woodworker's association building is now accessible. Buy a number of low level woodworking goods here. It might not seem like much now, but there are plans in the works for this location.</p>\r\n");
            builder.AddMarkupContent(54, "<p>Fixed a bug where players couldn't see the new NPC. Oops.</p>\r\n");
            builder.AddMarkupContent(55, "<p>Fixed a bug where experience bonuses from armor weren't being applied correctly.</p>\r\n");
            builder.AddMarkupContent(56, "<p>Fixed a bug where the sushi shop didn't work at all.</p>\r\n\r\n");
            builder.AddMarkupContent(57, "<h2>6/24/2019</h2>\r\n");
            builder.AddMarkupContent(58, "<p>The bank now remembers your sort style during each game session.</p>\r\n");
            builder.AddMarkupContent(59, "<p>Hunting now yields fewer resources from higher levels than before.</p>\r\n");
            builder.AddMarkupContent(60, "<p>You can now see your total level in the skills menu.</p>\r\n");
            builder.AddMarkupContent(61, "<p>Items in your inventory can now be locked by clicking the lock by their name. This prevents using, equipping, eating, selling, and depositing them accidentally.</p>\r\n");
            builder.AddMarkupContent(62, "<p>The game's UI should be a little less jumpy. I'm still trying to figure this css thing out.</p>\r\n");
            builder.AddMarkupContent(63, "<p>Leatherworking appears as a skill now but you can't train it yet.</p>\r\n");
            builder.AddMarkupContent(64, "<p>The content update is about half done. 3 more areas to complete!</p>\r\n");
            builder.AddMarkupContent(65, "<p>A new NPC in the wind hall explains the area a little better.</p>\r\n");
            builder.AddMarkupContent(66, "<p>Fixed a bug that caused some usable items to no longer work properly.</p>\r\n\r\n");
            builder.AddMarkupContent(67, "<h2>6/23/2019</h2>\r\n");
            builder.AddMarkupContent(68, "<p>Winning an autobattle should immediately update the UI now.</p>\r\n");
            builder.AddMarkupContent(69, "<p>Version number now appears at the top of the screen in both split and regular view.</p>\r\n");
            builder.AddMarkupContent(70, "<p>The game no longer crashes when you autosmith with a full inventory.</p>\r\n");
            builder.AddMarkupContent(71, "<p>It appears that clicking load game too soon after the game loads can cause your game to load improperly. I'm trying to work on a fix, but in the mean time, if your save game disappears, try reloading the page and waiting for a second before clicking load game.</p>\r\n");
            builder.AddMarkupContent(72, "<p>Monsters now have armor! I've tried to keep it low for current enemies, but some enemies in some areas will resist a lot of damage. Note that using an effective weapon ignores enemy armor.</p>\r\n\r\n");
            builder.AddMarkupContent(73, "<h2>6/22/2019</h2>\r\n");
            builder.AddMarkupContent(74, "<p>You can no longer leave the area while looking for an ore vein.</p>\r\n");
            builder.AddMarkupContent(75, "<p>Various bug fixes.</p>\r\n");
            builder.AddMarkupContent(76, "<p>Settings now save properly.</p>\r\n");
            builder.AddMarkupContent(77, "<p>The game now saves an encrypted savefile along with the regular one, and tries to load the encrypted file first. In a few days the regular file will be removed.</p>\r\n");
            builder.AddMarkupContent(78, "<p>A number of players have mentioned their game crashing while autosmithing, but I haven't been able to recreate it yet. Let me know if it happens to you.</p>\r\n");
            builder.AddMarkupContent(79, "<p>Having a negative number of things no longer breaks your save.</p>\r\n");
            builder.AddMarkupContent(80, "<p>Fish are now slightly slower to catch and nets now help slightly less for catching speed. The next big update will introduce other equipable gear to help compensate for this change.</p>\r\n");
            builder.AddMarkupContent(81, "<p>More disabled buttons now tell you why they are disabled.</p>\r\n");
            builder.AddMarkupContent(82, "<p>Food buffs no longer move your inventory around when they begin and end.</p>\r\n\r\n");
            builder.AddMarkupContent(83, "<h2>6/21/2019</h2>\r\n");
            builder.AddMarkupContent(84, "<p>You can no longer leave the area while auto battling.</p>\r\n");
            builder.AddMarkupContent(85, "<p>Fixed some bugs involving getting negative amounts of items.</p>\r\n");
            builder.AddMarkupContent(86, "<p>Begun work on the River Hoin update, which will include equipable things that aren't weapons, afk culinary arts training, a new skill, a new way to train HP, and some handy shops.</p>\r\n");
            builder.AddMarkupContent(87, "<p>The settings menu no longer crashes the game.</p>\r\n");
            builder.AddMarkupContent(88, "<p>With my recent Blazor update, bank search and withdraw x/sell x features had to be completely changed. </p>\r\n\r\n");
            builder.AddMarkupContent(89, "<h2>6/20/2019</h2>\r\n");
            builder.AddMarkupContent(90, "<p>Fixed some log texts so crafting arrows properly describes adding tips.</p>\r\n");
            builder.AddMarkupContent(91, "<p>Changed the way a number of engine things work. Hopefully nothing broke, but it should fix some rare bugs involving double gathering/crafting.</p>\r\n");
            builder.AddMarkupContent(92, "<p>Autosaving now appears in the ledger again. This will hopefully make it easier to tell if the system is actually working like it should.</p>\r\n");
            builder.AddMarkupContent(93, "<p>Auto smithing is now possible with the right follower! I've really tried to bugtest this feature well, but it's a complicated process. Let me know if anything breaks!</p>\r\n");
            builder.AddMarkupContent(94, "<p>Fixed a bug that made it impossible to smith with ore.</p>\r\n\r\n");
            builder.AddMarkupContent(95, "<h2>6/19/2019</h2>\r\n");
            builder.AddMarkupContent(96, "<p>Fixed a number of loading bugs caused by attempting to use the PlayFab API.</p>\r\n");
            builder.AddMarkupContent(97, "<p>Fixed a bug that made the save button sometimes disabled when it shouldn't be.</p>\r\n");
            builder.AddMarkupContent(98, "<p>Mousing over a buy follower button now tells you what skill they help with even when you don't have enough money to buy them with you.</p>\r\n");
            builder.AddMarkupContent(99, "<p>The early mining area now tells you the kinds of ores you can find in the area description.</p>\r\n");
            builder.AddMarkupContent(100, "<p>I've added a local save and load option to the settings menu. It should work perfectly, but I can only test it so much before releasing it. Let me know if it works for you!</p>\r\n");
            builder.AddMarkupContent(101, "<p>Auto smithing is almost ready! Just need to figure out one issue and it'll be ready for use. Thanks for waiting!</p>\r\n");
            builder.AddMarkupContent(102, "<p>Fixed a pretty bad bug that would crash your game if you entered the smithy without any ores or bars in your bank.</p>\r\n\r\n");
            builder.AddMarkupContent(103, "<h2>6/18/2019</h2>\r\n");
            builder.AddMarkupContent(104, "<p>Added a message to players if save/load isn't working properly. Hopefully this lets people know before they waste time playing and losing a save file.</p>\r\n");
            builder.AddMarkupContent(105, "<p>Made the sell menu in shops fit better on one line.</p>\r\n");
            builder.AddMarkupContent(106, "<p>By request menu sections now have separate scroll wheels. Let me know if you like this change!</p>\r\n");
            builder.AddMarkupContent(107, "<p>The skill info menus now gray out items you don't have the levels for yet.</p>\r\n");
            builder.AddMarkupContent(108, "<p>Compact bank view is now a toggle in the settings menu.</p>\r\n");
            builder.AddMarkupContent(109, "<p>You can now smith pickaxes.</p>\r\n");
            builder.AddMarkupContent(110, "<p>Selling from the bank is now possible with a newly released follower! You can find him in Tsu City.</p>\r\n");
            builder.AddMarkupContent(111, "<p>The bank UI has been redone to hopefully be more efficient.</p>\r\n");
            builder.AddMarkupContent(112, "<p>Mousing over items in your inventory will now show their item descriptions.</p>\r\n");
            builder.AddMarkupContent(113, "<p>Alchemic recipes that create Dust can now be toggled hidden.</p>\r\n");
            builder.AddMarkupContent(114, "<p>You can no longer carve logs while chopping trees.</p>\r\n");
            builder.AddMarkupContent(115, "<p>Made it impossible to hunt in areas where your hunting level is too low to catch anything.</p>\r\n");
            builder.AddMarkupContent(116, "<p>Mousing over a buy follower button will tell you what skill they help with and their max helping level.</p>\r\n\r\n");
            builder.AddMarkupContent(117, "<h2>6/17/2019</h2>\r\n");
            builder.AddMarkupContent(118, "<p>Local saving is in the works, but needs some more testing to be ready. Expect it soon!</p>\r\n");
            builder.AddMarkupContent(119, "<p>The whole menu system has been improved again! Let me know if anything is broken.</p>\r\n");
            builder.AddMarkupContent(120, "<p>Item icons have been shrunk.</p>\r\n");
            builder.AddMarkupContent(121, "<p>Space between items in inventory has been greatly reduced.</p>\r\n");
            builder.AddMarkupContent(122, "<p>Item actions in the inventory have been reduced to one line each.</p>\r\n");
            builder.AddMarkupContent(123, "<p>Various bug fixes.</p>\r\n");
            builder.AddMarkupContent(124, "<p>For people struggling with save games:Cookies do need to be enabled for save and load to work properly.</p>\r\n");
            builder.AddMarkupContent(125, "<p>Made withdrawing large stacks of items from the bank much much faster.</p>\r\n");
            builder.AddMarkupContent(126, "<p>Fixed the sell button layout a bit.</p>\r\n");
            builder.AddMarkupContent(127, "<p>Changed item prices to better align with rarity and purpose.</p>\r\n");
            builder.AddMarkupContent(128, "<p>Added access to the Water Hall.</p>\r\n");
            builder.AddMarkupContent(129, "<p>Made weapons stats fit better on one line in the bank.</p>\r\n");
            builder.AddMarkupContent(130, "<p>Added description text to some items that were missing them.</p>\r\n");
            builder.AddMarkupContent(131, "<p>You can now open money pouches even if your inventory is full.</p>\r\n");
            builder.AddMarkupContent(132, "<p>Fixed a bug that sometimes made it cost you double to buy a follower.</p>\r\n");
            builder.AddMarkupContent(133, "<p>Made it more clear when you actually hire a follower, and what to do with them.</p>\r\n");
            builder.AddMarkupContent(134, "<p>Fixed a huge bug that made a number of NPCs not actually visible on the map.</p>\r\n\r\n");
            builder.AddMarkupContent(135, "<h2>6/16/2019</h2>\r\n");
            builder.AddMarkupContent(136, "<p>Fixed a huge combat bug. Things that die now stay dead.</p>\r\n");
            builder.AddMarkupContent(137, "<p>Updated weapon stats and drop tables to be more in line with what you'd expect.</p>\r\n");
            builder.AddMarkupContent(138, "<p>You now gain HP experience from eating food.</p>\r\n");
            builder.AddMarkupContent(139, "<p>The UI is slightly more compact.</p>\r\n");
            builder.AddMarkupContent(140, "<p>Added colors to item icons to make them more visually distinct at a glance.</p>\r\n");
            builder.AddMarkupContent(141, "<p>Mousing over icons now tells you how much experience that item gives when gathered.</p>\r\n");
            builder.AddMarkupContent(142, "<p>People have been asking for a kongregate forum, but I believe it's up to Kongregate to grant those. In the mean time, I have made a subreddit over at /r/Quepland on Reddit.</p>\r\n");
            builder.AddMarkupContent(143, "<p>I'm aware some people are having an issue with their saves. I think I've fixed it, but I can't reproduce the problem, so if it keeps happening let me know with as much information as you can. I'm sorry for any frustration this has caused.</p>\r\n");
            builder.AddMarkupContent(144, "<p>Added version numbers in the updates menu to make bug reports easier to pinpoint.</p>\r\n");
            builder.AddMarkupContent(145, "<p>Fixed a bug that caused item drops to be way too high for some items.</p>\r\n");
            builder.AddMarkupContent(146, "<p>Fixed a bug that let you still equip items you couldn't after your boost ends.</p>\r\n");
            builder.AddMarkupContent(147, "<p>You can no longer use items while smithing.</p>\r\n\r\n");
            builder.AddMarkupContent(148, "<h2>6/15/2019</h2>\r\n");
            builder.AddMarkupContent(149, "<p>Fixed a bug with npcs who don't cost money.</p>\r\n");
            builder.AddMarkupContent(150, "<p>Fixed a bug caused by entering a building while gathering.</p>\r\n");
            builder.AddMarkupContent(151, "<p>Added a low level bow and arrow to the starter store to allow for hunting.</p>\r\n");
            builder.AddMarkupContent(152, "<p>Increased the odds of catching higher level animals while hunting.</p>\r\n");
            builder.AddMarkupContent(153, "<p>Increased hunting experience gained for all animals.</p>\r\n");
            builder.AddMarkupContent(154, "<p>Arrows now only have a chance to be lost on use.</p>\r\n");
            builder.AddMarkupContent(155, "<p>Fixed a bug that required you to have an ore with you to smelt bars.</p>\r\n");
            builder.AddMarkupContent(156, "<p>Doubled manual smithing speed.</p>\r\n");
            builder.AddMarkupContent(157, "<p>Auto smithing is now possible with the right follower. Currently it only works with 1 inventory at a time.</p>\r\n");
            builder.AddMarkupContent(158, "<p>Added a message for item drops from battles.</p>\r\n");
            builder.AddMarkupContent(159, "<p>Added a settings menu.</p>\r\n");
            builder.AddMarkupContent(160, "<p>Added a split view toggle in settings.</p>\r\n");
            builder.AddMarkupContent(161, "<p>Replaced repeat messages with a number in parentheses after.</p>\r\n");
            builder.AddMarkupContent(162, "<p>Fixed a bug that prevented players from increasing gather speed with better tools.</p>\r\n");
            builder.AddMarkupContent(163, "<p>Balanced axe bonuses to better align with metal rarities.</p>\r\n\r\n");
            builder.AddMarkupContent(164, "<h2>6/14/2019</h2>\r\n");
            builder.AddMarkupContent(165, "<p>Fixed all free inventory slot issues.</p>\r\n");
            builder.AddMarkupContent(166, "<p>Made low level unfinished arrows work with more low level arrow tips.</p>\r\n");
            builder.AddMarkupContent(167, "<p>Removed auto save message. Don't worry! It's still saving.</p>\r\n");
            builder.AddMarkupContent(168, "<p>Due to popular demand, you can now smelt bars as well as ores.</p>\r\n");
            builder.AddMarkupContent(169, "<p>Most recent messages are now on the top of the list.</p>\r\n");
            builder.AddMarkupContent(170, "<p>Fixed a host of bugs surrounding the Kogoe Gym. It should work properly now.</p>\r\n");
            builder.AddMarkupContent(171, "<p>Fixed arrow creation bugs.</p>\r\n");
            builder.AddMarkupContent(172, "<p>Added a compact view toggle for the bank.</p>\r\n");
            builder.AddMarkupContent(173, "<p>Fixed some areas not appearing in the sidebar.</p>\r\n");
            builder.AddMarkupContent(174, "<p>Fixed a bug with smithing bars taking ores instead.</p>\r\n");
            builder.AddMarkupContent(175, "<p>Fixed a bug with compact toggle not working when searching.</p>\r\n");
            builder.AddMarkupContent(176, "<p>Fixed the ore searching button.</p>\r\n");
            builder.AddMarkupContent(177, "<p>Fixed the copper sword icon.</p>\r\n");
            builder.AddMarkupContent(178, "<p>Fixed a bug that prevented gaining Alchemy experience.</p>\r\n");
            builder.AddMarkupContent(179, "<p>Modified some item prices to be more consistent.</p>\r\n\r\n");
            builder.AddMarkupContent(180, "<h2>6/13/2019</h2>\r\n");
            builder.AddMarkupContent(181, "<p>Fixed a bug that showed the wrong number of free inventory spaces when crafting.</p>\r\n");
            builder.AddMarkupContent(182, "<p>Fixed a but that prevented making arrows.</p>\r\n");
            builder.AddMarkupContent(183, "<p>Added arrow damage info to inventory and bank menus.</p>\r\n");
            builder.AddMarkupContent(184, "<p>Fixed a bug that prevented making some kinds of sushi.</p>\r\n");
            builder.AddMarkupContent(185, "<p>Fixed some bugs dealing with leaving the page when gathering or hunting.</p>\r\n");
            builder.AddMarkupContent(186, "<p>Fixed an issue with smithing sometimes not let players finish making their bars.</p>\r\n\r\n");
            // From here on the page is built from structured frames instead of markup, because the
            // button needs an event handler that raw HTML cannot attach. Sequence 187 is the p
            // element that wraps the button.
            builder.OpenElement(187, "p");
            // The button is nested inside the still-open p. Anything added before the matching
            // CloseElement becomes a child or attribute of the button.
            builder.OpenElement(188, "button");
            // Attributes must come directly after OpenElement and before any child content. Moving
            // this below AddContent would make the builder throw InvalidOperationException.
            builder.AddAttribute(189, "class", "btn btn-primary");
            // The renderer turns a delegate attribute named onclick into a browser click handler.
            // The lambda captures this component, so the component is treated as the event
            // receiver and re-renders after the handler returns. ShowUsername is async void, so
            // the Action returns at its first await. That re-render therefore happens before the
            // username arrives.
            builder.AddAttribute(190, "onclick", new Action(() => ShowUsername()));
            // AddContent with a string adds an HTML-encoded text frame, unlike the markup frames
            // above. The label shows exactly as written.
            builder.AddContent(191, "Test Kongregate API");
            // CloseElement closes the innermost open element, so this call ends the button.
            builder.CloseElement();
            // The second close ends the p element opened at sequence 187, which leaves the builder
            // balanced at the end of the render.
            builder.CloseElement();
        }

        /// <summary>
        /// [Inject] makes the renderer set this property from the dependency injection container
        /// after construction and before OnInitialized. This works for non-public properties too.
        /// If the service is not registered, the component cannot be created and an exception is
        /// thrown.
        /// </summary>
        [Inject]
        NavigationManager UriHelper { get; set; }

        /// <summary>
        /// The JS interop runtime that ShowUsername uses to call into the browser page.
        /// </summary>
        [Inject]
        IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Injected the same way. ShowUsername passes its result here as a single text message.
        /// </summary>
        [Inject]
        private MessageManager MessageManager { get; set; }

        /// <summary>
        /// Runs in response to the button click. It awaits the browser call, then builds one
        /// message string and passes it on. Code after the await runs only when the JS call
        /// succeeds; if the call throws, no message is added.
        /// </summary>
        private async void ShowUsername()
        {
            // InvokeAsync resolves the dotted name from the browser's global window object, calls
            // the function it finds, and deserializes the returned value as a string. If the JS
            // side returns null or undefined, username is null.
            string username = await JSRuntime.InvokeAsync<string>("kongregateFunctions.getUsername");
            // Concatenating a null username with a string yields just the prefix text, so a null
            // result still produces a message with nothing after "Your username is ".
            MessageManager.AddMessage("Your username is " + username);
        }

        /// <summary>
        /// Shared game state whose StateChanged event drives re-rendering of this page. The
        /// subscription made in OnInitialized and the removal in Dispose must target this same
        /// instance.
        /// </summary>
        [Inject] private GameState GameState { get; set; }

        /// <summary>
        /// Runs once per component instance, after injection and before the first render. That
        /// order makes GameState non-null when the handler is attached.
        /// </summary>
        protected override void OnInitialized()
        {
            // Attaches the handler for the component's lifetime. If GameState outlives this page,
            // the event holds a reference to the component until Dispose detaches it.
            GameState.StateChanged += OnGameStateChanged;
            // Requests a render. Because BuildRenderTree is all literals, the resulting tree
            // matches the first render apart from the new click delegate.
            StateHasChanged();
        }

        /// <summary>
        /// Explicit IDisposable implementation. The renderer calls it when the component is removed
        /// from the render tree, for example on navigating to another route. It runs at most once
        /// per instance.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Removing the same method group detaches the handler added in OnInitialized. Without
            // this, later game-state changes would keep invoking StateHasChanged on a component
            // that is no longer displayed, and the component would stay reachable from GameState.
            GameState.StateChanged -= OnGameStateChanged;
        }

        /// <summary>
        /// Its signature matches the standard EventHandler shape (object, EventArgs), so it can be
        /// subscribed to StateChanged. Both sender and e are ignored: any change triggers a full
        /// re-render of this page.
        /// </summary>
        private void OnGameStateChanged(object sender, EventArgs e)
        {
            // Schedules a call to BuildRenderTree. The markup is static, so the re-render rebuilds
            // the same frames and the diff finds only the replaced onclick delegate.
            StateHasChanged();
        }

        /// <summary>
        /// Injected through the same [Inject] mechanism as the other services, so HttpClient must
        /// be registered in the container for this page to be constructed.
        /// </summary>
        [Inject]
        private HttpClient Http { get; set; }
    }
}
