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

        public MenuItem(String Desc, UpdateMenuFunc UpdateFunc, String Value = null)
        {
            SetDefaultValues(Desc, UpdateFunc, Value);
        }

        public MenuItem(String Desc, UpdateMenuFunc UpdateFunc, String Value,bool aRender)
        {
            SetDefaultValues(Desc, UpdateFunc, Value);
            // Overrides the true that SetDefaultValues just set, so this assignment must stay
            // after that call.
            Render = aRender;
        }

        private void SetDefaultValues(String Desc, UpdateMenuFunc UpdateFunc, String Value)
        {
            Description = Desc;

            // The constructor's UpdateFunc parameter becomes the chosen callback, not
            // UpdateFunction.
            SelectedFunction = UpdateFunc;
            IsSelected = false;
            InfoMessage = Value;

            // UpdateFunction always starts null; callers assign it after construction if needed.
            UpdateFunction = null;
            Render = true;
        }
    }
}
