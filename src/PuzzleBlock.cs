/*
 * Represents one block of a puzzle grid: its colour, its connector, bomb, concrete and dice-number
 * variants, and the colours of its neighbours, which other code sets. Removal starts when
 * RemoveBlock or VanishBlock is called. Update must then be called every frame to shrink the block
 * in three phases until state becomes removed, and Draw renders the current size and colour. While
 * a block is in the normal state, Update grows its scale back to 1, so a block given a smaller
 * setScale pops in.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace LinkPop
{
    public class PuzzleBlock
    {
        public enum blockState
        {
            normal,
            removing,
            removed
        }
        Texture2D blocktex; 

        

        Texture2D dice;
        Texture2D concrete;

        SpriteFont font;

        /// <summary>
        /// originalCol starts equal to col. Draw paints originalCol, and only the removal animation
        /// changes it.
        /// </summary>
        public PuzzleBlock(Texture2D tex, bool isConnector, Color pegCol, SpriteFont sFont, 
            Texture2D diceTex, Texture2D concreteTex)
        {
            blocktex = tex;
            connector = isConnector;
            col = pegCol;
            font = sFont;
            dice = diceTex;
            concrete = concreteTex;
            originalCol = pegCol;
        }
        bool connector; //is this peg a connector peg?
        //colour
        Color col; //current colour
        public Color colour
        {
            get
            {
                return col;
            }
        }
        Color originalCol; //original colour

        /// <summary>
        /// These neighbour colours are only stored and returned here; nothing in this class reads
        /// them.
        /// </summary>
        Color? colAtLeft = null; //if null, there is no peg to the left of this one
        Color? colAtRight = null; //if null, there is no peg to the right of this one
        Color? colAtBottom = null; //if null, there is no peg to the bottom of this one
        public Color? colourAtLeft
        {
                get { return colAtLeft; } 
                set {colAtLeft = value;}
        }
        public Color? colourAtRight
        {
                get { return colAtRight; }
                set { colAtRight = value; }

        }
        public Color? colourAtBottom
        {
            get { return colAtBottom; }
            set { colAtBottom = value; }
        }


      public bool isConnector
        {
          get
            {
                return connector;
            }
        }

      bool bBomb = false;
      bool isNumBlock = false;
      bool bConcrete = false;
      int num = 0;
      blockState currentState = blockState.normal;
      /// <summary>
      /// scale is the drawn size. scaleEx is a countdown run before shrinking begins. extra is a
      /// short wait after scale reaches zero, before the state becomes removed.
      /// </summary>
      float scale = 1.0f;
      float scaleEx = 1.0f;
      float extra = 1.0f;
      /// <summary>
      /// Draw shows this number on bomb blocks, except while they are being removed.
      /// </summary>
      int iTimeTillExplosion = 9;
      public bool bomb
      {
          get
          {
              return bBomb;
          }
          set
          {
              bBomb = value;
          }
      }
      public bool isConcrete
      {
          get
          {
              return bConcrete;
          }
          set
          {
              bConcrete = value;
          }
      }
      public bool numberBlock
      {
          get
          {
              return isNumBlock;          
          }
          set
          {
              isNumBlock = value; 
          }
      }
      public float setScale
      {
          set
          {
              scale = value;
          }
      }
      public int number
      {
          get
          {
              return num;
          }
          set
          {
              num = value;
          }
      }
      public int timeTillExplosion
      {
          get
          {
              return iTimeTillExplosion;
          }
          set
          {
              iTimeTillExplosion = value;
          }
      }
       public void RemoveBlock()
       {
           currentState = blockState.removing;
           timeTillExplosion = 10000;
       }
       /// <summary>
       /// VanishBlock matches RemoveBlock but caps scaleEx at 0.1 and extra at 0.01. From 0.1,
       /// scaleEx reaches zero after about two updates, which misses both white-flash windows. The
       /// shrink then runs as usual, and extra expires in one update.
       /// </summary>
       public void VanishBlock()
       {
           currentState = blockState.removing;
           timeTillExplosion = 10000;
           if (scaleEx > 0.1f)
           {
               scaleEx = 0.1f;
           }
           if (extra > 0.01f)
           {
               extra = 0.01f;
           }
       }
       public void Update(GameTime gameTime)
       {
           if (currentState == blockState.removing)
           {
               // Starting from 1.0, scaleEx takes about twenty updates at 0.05 each to run out,
               // and scale stays unchanged until it does.
               if (scaleEx > 0.0f)
               {
                   scaleEx -= 0.05f;
               }
               else
               {
                    
                   if (scale > 0f)
                   {
                       scale -= 0.05f;
                   }
               }
               // This check runs in the same update that may have just brought scale to zero, so
               // extra starts counting down on that frame. It then takes about twenty more updates
               // from 1.0.
               if (scale <= 0f)
               {
                   extra -= 0.05f;
               }
               if (extra <= 0f)
               {
                   // extra is set back to 1 here, but scale and scaleEx stay at their spent
                   // values.
                   currentState = blockState.removed;
                   extra = 1f;
               }
               // Resetting to col every frame makes a flash last only while scaleEx is inside a
               // window. The windows (0.6 to 0.8 and 0.2 to 0.4) each give a flash of about three
               // frames.
               originalCol = col;


               if (scaleEx > 0.6 && scaleEx < 0.8)
               {
                   originalCol = Color.White;
               }
               if (scaleEx > 0.2 && scaleEx < 0.4)
               {
                   originalCol = Color.White;
               }
           }
           else if (currentState != blockState.removed)
           {
               // Only a block that is neither removing nor removed grows. For example, after
               // setScale 0 it takes about twenty updates to reach 1, and the clamp removes any
               // float overshoot.
               if (scale < 1.0f)
               {
                   scale += 0.05f;
               }
               if (scale > 1.0f)
               {
                   scale = 1.0f;
               }
           }
       }

       public blockState state
       {
           get
           {
               return currentState;
           }
       }
        
        public void Draw(SpriteBatch sBatch, Rectangle position, int connectorDirection)
        {
            //the center of the square image
            Vector2 centerOfSquare = new Vector2(blocktex.Width / 2, blocktex.Width / 2);

            Rectangle? sourceRectangle = null;
            if (connector)
            {
                //if this is a connector peg, define the sourceRectangle to be the peg to the left, top, bottom or right
                sourceRectangle = new Rectangle(0, connectorDirection * 45, blocktex.Width, blocktex.Width);
            }

            Texture2D tex = blocktex;
            // This local copy of originalCol carries any white flash.
            Color col = originalCol;
            if (bConcrete)
            {
                tex = concrete;
                col = Color.Gray;
            }
            sBatch.Draw(tex, new Vector2(position.X,position.Y), sourceRectangle, col, 0f, 
                centerOfSquare, scale, SpriteEffects.None, 0f);
            if (bBomb && currentState != blockState.removing)
            {
                sBatch.DrawString(font, timeTillExplosion.ToString(),
                    new Vector2(position.X-5, position.Y-10), Color.Black);
                
            }
            if (isNumBlock && currentState != blockState.removed)
            {
                // Dice faces are 45-pixel rows, so number 1 uses row 0, and num must be at least 1
                // to land inside the texture.
                sBatch.Draw(dice, new Vector2(position.X, position.Y), new Rectangle(0,(num-1)*45, dice.Width,dice.Width), Color.White, 0f,
                centerOfSquare, scale, SpriteEffects.None, 1f);
            }
        }
        
    }
}
