/*
 * Shows a card for the player's last levelled skill, with its name and unboosted level, current
 * experience, experience left to the next threshold, and a lock icon that toggles
 * LastLevelledSkillLocked. Nothing is drawn while LastLevelledSkill is null, and the card redraws
 * whenever GameState raises StateChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Quepland.Shared
{
    public class ExperienceCard : ComponentBase, IDisposable
    {
        [Inject]
        private GameState GameState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, LoadExperienceCard());
        }
        private RenderFragment LoadExperienceCard() => builder =>
        {
            if (GameState.GetPlayer().LastLevelledSkill != null)
            {
                Skill s = GameState.GetPlayer().GetSkill(GameState.GetPlayer().LastLevelledSkill);
                // toLevel is the value GetExperienceRequired returns for the unboosted level minus
                // the skill's current experience, so a skill at 1,200 experience with a threshold
                // of 1,500 shows 300.
                long toLevel = Extensions.GetExperienceRequired(s.GetSkillLevelUnboosted()) - s.SkillExperience;
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "img");
                // The lock icon sits further left in split view; both layouts lift it 18px.
                if (!GameState.isSplitView)
                {
                    builder.AddAttribute(2, "style", "top:-18px;position:relative;left:-10px;height:18px;width:18px;");
                }
                else
                {
                    builder.AddAttribute(2, "style", "top:-18px;position:relative;left:-95px;height:18px;width:18px;");
                }
                if (GameState.GetPlayer().LastLevelledSkillLocked)
                {
                    builder.AddAttribute(3, "src", "data/ItemIcons/Lock.png");
                }
                else
                {
                    builder.AddAttribute(3, "src", "data/ItemIcons/Unlock.png");
                }
                builder.AddAttribute(4, "onclick", new Action(() => ToggleLockedSkill()));
                builder.CloseElement();
                
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "style", "top:0px;position:absolute;right:10px");
                builder.AddContent(7, GameState.GetPlayer().LastLevelledSkill + "(" + s.GetSkillLevelUnboosted() + ")");
                builder.CloseElement();

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "style", "top:17px;position:absolute;right:10px");
                // The n0 format adds group separators and drops decimals, so 12345 shows as 12,345
                // in an English culture.
                builder.AddContent(10, "Current:" + string.Format("{0:n0}", s.SkillExperience));
                builder.CloseElement();

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "style", "top:34px;position:absolute;right:10px");
                builder.AddContent(13, "To Level:" + string.Format("{0:n0}", toLevel));
                builder.CloseElement();

                builder.CloseElement();
            }
        };


        /// <summary>
        /// Flips the player's lock flag; the icon source reads the same flag on the next render.
        /// </summary>
        void ToggleLockedSkill()
        {
            GameState.GetPlayer().LastLevelledSkillLocked = !GameState.GetPlayer().LastLevelledSkillLocked;
        }

        /// <summary>
        /// Sets the skill name that this card reads when it renders.
        /// </summary>
        private void SetLastLevelledSkill(string skill)
        {
            GameState.GetPlayer().LastLevelledSkill = skill;
        }
        
        protected override void OnInitialized()
        {
            // The subscription redraws the card when a skill levels elsewhere, and Dispose removes
            // it.
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        public void Dispose()
        {

            GameState.StateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(object sender, EventArgs e) => StateHasChanged();
    }
}
