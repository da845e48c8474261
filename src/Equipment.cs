/*
 * Holds a fixed catalog of 35 equipment items, seven types with five tiers each, and answers
 * lookups into it by overall index, by type plus position within that type, or by reference. The
 * catalog array is built when an Equipment object is constructed, and it reads icons from
 * Game.MenuMan.mEquipmentIcons at that moment; InitialiseEquipmentTextures re-reads them later.
 * Positions within a type come from walking the array in order, so the order of entries defines
 * each item's tier. Lookups that find nothing fall back to index 0 rather than failing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Lacrosse
{
    public class Equipment
    {
        /// <summary>
        /// Display names, one per type, in EquipmentType order so (int)type indexes it; seven
        /// entries for the seven real types.
        /// </summary>
        public string[] EquipmentTypeNames = new string[] 
        {
            "Rib Pads",
            "Shoulders",
            "Gloves",
            "Elbow Guards",
            "Shoes",
            "Heads",
            "Shafts"
        };
        /// <summary>
        /// Jagged array indexed the same way as EquipmentTypeNames; each inner array holds exactly
        /// one line of text.
        /// </summary>
        public string[][] EquipmentTypeDescriptions = new string[][]
        {
            new string[1] {"rib pads = sprint bar recharge" },
            new string[1] {"shoulder pads = body checks" },
            new string[1] {"gloves = shot speed" },
            new string[1] {"elbow guards = stick protection" },
            new string[1] {"shoes = speed" },
            new string[1] {"head = groundballs" },
            new string[1] {"shaft = stick checks" },
        };

        public enum EquipmentType
        {
            eRibPads,
            eShoulderPads,
            eGloves,
            eArmPads,
            eShoes,
            eHead,
            eShafts,
            /// <summary>
            /// Not a real type: its value, 7, is the count of the types above, and no catalog entry
            /// uses it, so NumUpgrades returns 0 for it.
            /// </summary>
            eNumEquipmentTypes
        };

        /// <summary>
        /// Position of an item within its category, from the cheapest up.
        /// </summary>
        public enum GameRanking
        {
            Rookie
        };

        /// <summary>
        /// One catalog entry. Its fields are public and mutable, and InitialiseEquipmentTextures
        /// overwrites Icon after construction.
        /// </summary>
        public class EquipmentInfo
        {
            public string Title;
            public string TextureName;
            public string Description;
            public Texture2D  Icon;
            public int Cost;
            /// <summary>
            /// Tier number, 1 to 5 in the table, equal to the item's position within its type plus
            /// one.
            /// </summary>
            public int Stars;
            public EquipmentType Type;

            /// <summary>
            /// Parameters run title, description, texture name, icon, cost, stars, type; the
            /// description comes before the texture name, unlike the field order, so the two string
            /// arguments can be swapped unnoticed.
            /// </summary>
            public EquipmentInfo(string aTitle, string Desc, string TexName, Texture2D Ic, int Co, int Star, EquipmentType T)
            {
                Title = aTitle;
                Description = Desc;
                Icon = Ic;
                TextureName = TexName;
                Cost = Co;
                Stars = Star;
                Type = T;
            }

        } 

        /// <summary>
        /// Direct lookup by overall catalog index, valid from 0 to 34; anything else throws
        /// IndexOutOfRangeException. GetIndexOfType and EquipmentIndex produce such indices.
        /// </summary>
        public EquipmentInfo GetEquip(int i)
        {
            return EquipmentInf[i];
        }

        public void InitialiseEquipmentTextures()
        {
            foreach (EquipmentInfo e in EquipmentInf)
            {
                // The field initialisers captured the icons once, at construction; this picks up
                // whatever the shared icon array holds now, one slot per type, so that array needs
                // at least seven entries.
                e.Icon = Game.MenuMan.mEquipmentIcons[(int)e.Type];
            }
        }

        /// <summary>
        /// Always 35, the size of the whole catalog across all types.
        /// </summary>
        public int NumUpgrades()
        {
            return EquipmentInf.Length;
        }

        /// <summary>
        /// Converts a zero-based position within one type into an overall catalog index by counting
        /// matching entries in array order. Example: eShoulderPads with Sel 2 skips indices 0 to 9,
        /// counts 10 and 11, and returns 12. A Sel that is negative or not below the type's count
        /// returns 0, which is also the real index of the first gloves item.
        /// </summary>
        public int GetIndexOfType(int Sel, EquipmentType Type)
        {
            int Index = 0;
            int Count = 0;
            foreach (EquipmentInfo E in EquipmentInf)
            {
                if (E.Type == Type)
                {
                    if (Count == Sel)
                        return Index;
                    Count++;
                }
                Index++;
            }
            return 0;
        }

        /// <summary>
        /// Finds an entry by reference, since EquipmentInfo does not override equality; a separate
        /// object with identical fields, or null, is not found and yields 0.
        /// </summary>
        public int EquipmentIndex(EquipmentInfo aE)
        {
            int Index = 0;
            foreach (EquipmentInfo E in EquipmentInf)
            {
                if (E == aE)
                    return Index;
                Index++;
            }
            return 0;
        }
        /// <summary>
        /// Same walk as GetIndexOfType but returns the entry itself; eHead with i 0 gives the entry
        /// at index 25, Head 1. A miss returns EquipmentInf[0], the first gloves item, not null.
        /// </summary>
        public EquipmentInfo GetEquip(int i, EquipmentType Type)
        {
            int Count = 0;
            foreach (EquipmentInfo E in EquipmentInf)
            {
                if (E.Type == Type)
                {
                    if (Count == i)
                        return E;

                    Count++;
               }
            }

            return EquipmentInf[0];
        }
        /// <summary>
        /// Counts entries of one type: 5 for each real type with the current table, 0 for
        /// eNumEquipmentTypes.
        /// </summary>
        public int NumUpgrades(EquipmentType Type)
        {

            int count = 0;
            foreach (EquipmentInfo E in EquipmentInf)
            {
                if (E.Type == Type)
                {
                    count++;
                }
            }
            return count;
        }


        /// <summary>
        /// The declared size must equal the number of initialisers or the code does not compile.
        /// Entries sit in blocks of five per type: gloves 0-4, eRibPads 5-9, shoulder pads 10-14,
        /// arm pads 15-19, shoes 20-24, heads 25-29, shafts 30-34, so block order differs from enum
        /// order. Within a block cost rises 500, 1000, 1250, 1500, 2000 and stars 1 to 5, and the
        /// position-based lookups treat this order as tier order. Constructing Equipment reads
        /// Game.MenuMan.mEquipmentIcons here, so it must be reachable first.
        /// </summary>
        EquipmentInfo[] EquipmentInf = new EquipmentInfo[35] 
        {
             //Gloves
             new EquipmentInfo("Gloves 1","Basic Gloves","Gfx/FE/Equip/RBK/RBK3K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eGloves],500,1,EquipmentType.eGloves),
             new EquipmentInfo("Gloves 2","Basic Gloves","Gfx/FE/Equip/RBK/RBK5K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eGloves],1000,2,EquipmentType.eGloves),
             new EquipmentInfo("Gloves 3","Basic Gloves","Gfx/FE/Equip/RBK/RBK7K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eGloves],1250,3,EquipmentType.eGloves),
             new EquipmentInfo("Gloves 4","Basic Gloves","Gfx/FE/Equip/RBK/RBK9K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eGloves],1500,4,EquipmentType.eGloves),
             new EquipmentInfo("Gloves 5","Basic Gloves","Gfx/FE/Equip/RBK/RBK10K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eGloves],2000,5,EquipmentType.eGloves),
             //helmet
             new EquipmentInfo("Helmet 1","Helmet","Gfx/FE/Equip/RBK/RBK3K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eRibPads],500,1,EquipmentType.eRibPads),
             new EquipmentInfo("Helmet 2","Helmet","Gfx/FE/Equip/RBK/RBK5K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eRibPads],1000,2,EquipmentType.eRibPads),
             new EquipmentInfo("Helmet 3","Helmet","Gfx/FE/Equip/RBK/RBK7K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eRibPads],1250,3,EquipmentType.eRibPads),
             new EquipmentInfo("Helmet 4","Helmet","Gfx/FE/Equip/RBK/RBK9K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eRibPads],1500,4,EquipmentType.eRibPads),
             new EquipmentInfo("Helmet 5","Helmet","Gfx/FE/Equip/RBK/RBK10K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eRibPads],2000,5,EquipmentType.eRibPads),
             //SHoulders
             new EquipmentInfo("Shoulder Pads 1","Pads","Gfx/FE/Equip/RBK/RBK3K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoulderPads],500,1,EquipmentType.eShoulderPads),
             new EquipmentInfo("Shoulder Pads 2","Pads","Gfx/FE/Equip/RBK/RBK5K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoulderPads],1000,2,EquipmentType.eShoulderPads),
             new EquipmentInfo("Shoulder Pads 3","Pads","Gfx/FE/Equip/RBK/RBK7K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoulderPads],1250,3,EquipmentType.eShoulderPads),
             new EquipmentInfo("Shoulder Pads 4","Pads","Gfx/FE/Equip/RBK/RBK9K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoulderPads],1500,4,EquipmentType.eShoulderPads),
             new EquipmentInfo("Shoulder Pads 5","Pads","Gfx/FE/Equip/RBK/RBK10K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoulderPads],2000,5,EquipmentType.eShoulderPads),
             //Arm Pads
             new EquipmentInfo("Elbow Pads 1","Pads","Gfx/FE/Equip/RBK/RBK3K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eArmPads],500,1,EquipmentType.eArmPads),
             new EquipmentInfo("Elbow Pads 2","Pads","Gfx/FE/Equip/RBK/RBK5K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eArmPads],1000,2,EquipmentType.eArmPads),
             new EquipmentInfo("Elbow Pads 3","Pads","Gfx/FE/Equip/RBK/RBK7K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eArmPads],1250,3,EquipmentType.eArmPads),
             new EquipmentInfo("Elbow Pads 4","Pads","Gfx/FE/Equip/RBK/RBK9K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eArmPads],1500,4,EquipmentType.eArmPads),
             new EquipmentInfo("Elbow Pads 5","Pads","Gfx/FE/Equip/RBK/RBK10K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eArmPads],2000,5,EquipmentType.eArmPads),
             //Shoes
             new EquipmentInfo("Shoes 1","Shoes","Gfx/FE/Equip/RBK/RBK3K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoes],500,1,EquipmentType.eShoes),
             new EquipmentInfo("Shoes 2","Shoes","Gfx/FE/Equip/RBK/RBK5K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoes],1000,2,EquipmentType.eShoes),
             new EquipmentInfo("Shoes 3","Shoes","Gfx/FE/Equip/RBK/RBK7K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoes],1250,3,EquipmentType.eShoes),
             new EquipmentInfo("Shoes 4","Shoes","Gfx/FE/Equip/RBK/RBK9K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoes],1500,4,EquipmentType.eShoes),
             new EquipmentInfo("Shoes 5","Shoes","Gfx/FE/Equip/RBK/RBK10K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShoes],2000,5,EquipmentType.eShoes),        
             //Heads
             new EquipmentInfo("Head 1","Heads","Gfx/FE/Equip/RBK/RBK3K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eHead],500,1,EquipmentType.eHead),
             new EquipmentInfo("Head 2","Heads","Gfx/FE/Equip/RBK/RBK5K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eHead],1000,2,EquipmentType.eHead),
             new EquipmentInfo("Head 3","Heads","Gfx/FE/Equip/RBK/RBK7K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eHead],1250,3,EquipmentType.eHead),
             new EquipmentInfo("Head 4","Heads","Gfx/FE/Equip/RBK/RBK9K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eHead],1500,4,EquipmentType.eHead),
             new EquipmentInfo("Head 5","Heads","Gfx/FE/Equip/RBK/RBK10K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eHead],2000,5,EquipmentType.eHead),         
            //Shafts
             new EquipmentInfo("Shaft 1","stick","Gfx/FE/Equip/RBK/RBK3K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShafts],500,1,EquipmentType.eShafts),
             new EquipmentInfo("Shaft 2","stick","Gfx/FE/Equip/RBK/RBK5K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShafts],1000,2,EquipmentType.eShafts),
             new EquipmentInfo("Shaft 3","stick","Gfx/FE/Equip/RBK/RBK7K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShafts],1250,3,EquipmentType.eShafts),
             new EquipmentInfo("Shaft 4","stick","Gfx/FE/Equip/RBK/RBK9K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShafts],1500,4,EquipmentType.eShafts),
             new EquipmentInfo("Shaft 5","stick","Gfx/FE/Equip/RBK/RBK10K",Game.MenuMan.mEquipmentIcons[(int)EquipmentType.eShafts],2000,5,EquipmentType.eShafts)         
 

        };


    }
}
