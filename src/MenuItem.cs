/*
 * Holds one menu entry's text, optional info message and selection callback. Both constructors go
 * through SetDefaultValues, so each item starts unselected with no update callback, and the
 * four-argument constructor then replaces the default Render of true.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Lacrosse
{
    public class MenuItem
    {
        public string InfoMessage;
        public string Description;

        public UpdateMenuFunc SelectedFunction;
        public UpdateMenuFunc UpdateFunction;

        public Boolean IsSelected;
        public bool Render;

        public MenuItem(String Desc, UpdateMenuFunc SelectFunc, String Info = null)
        {
            SetDefaultValues(Desc, SelectFunc, Info);
        }

        public MenuItem(String Desc, UpdateMenuFunc SelectFunc, String Info,bool aRender)
        {
            SetDefaultValues(Desc, SelectFunc, Info);
            // This must come after SetDefaultValues, which sets Render to true and would otherwise
            // overwrite aRender.
            Render = aRender;
        }

        private void SetDefaultValues(String Desc, UpdateMenuFunc SelectFunc, String Info)
        {
            Description = Desc;

            // The constructor's SelectFunc parameter becomes the chosen callback, not
            // UpdateFunction.
            SelectedFunction = SelectFunc;
            IsSelected = false;
            InfoMessage = Info;

            // No constructor takes an update callback, so UpdateFunction stays null until it is
            // assigned from outside.
            UpdateFunction = null;
            Render = true;
        }
    }
}
