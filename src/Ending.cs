/*
 * Plays a timed victory cutscene. Sky layers, a tinted building backdrop and a dark, tilted
 * character sprite animate, and then a "VICTORY" heading and a multi-line quote fade in over smoke
 * particles. Update adds elapsed seconds to timer and checks input through updateKeyboard. It then
 * lets UpdateEndingActions move and fade elements inside timer windows, and updates the smoke
 * system. Draw only renders the fields those steps change. A skip input jumps to the final frame,
 * and once timer exceeds 32 a listed button ends the scene in the credits mode.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LinkPop {
	public class Ending {
		Texture2D buildings;
		Texture2D skySoviet;
		Texture2D character;
		Texture2D blueSky;

		float endFade = 0;


		//For display text:
		SpriteFont fontStampLarge;
		SpriteFont punkSmall;
		String quote = "Above all, we must realize that no arsenal,\ror no weapon in the arsenals of the world,\ris so formidable as the will and moral courage of free men and women.\rIt is a weapon our adversaries in today's world do not have.\r- Ronald Regan";
		Vector2 charPosition;
		Vector2 backgroundPosition;
		Vector2 skyPosition;
		/// <summary>
		/// Alpha of the overlay sky; counting down from 255 reveals the blue sky drawn beneath it.
		/// </summary>
		byte skyVisibility = 255;
		/// <summary>
		/// red and blue tint the buildings; between 20 and 25 seconds each changes by one per call,
		/// so 255 calls turn pure red into pure blue.
		/// </summary>
		byte red = 255;
		byte blue = 0;
		byte victoryAlpha = 0;
		byte quoteAlpha = 0;
		private float charRotation = 0.11f;
		Vector2 screenSize;
		Random generator;
		ExplosionSmokeParticleSystem smoke;
		float startWhen = 16;
		/// <summary>
		/// Cue 0, started in the constructor, is stopped when the scene exits to credits.
		/// </summary>
		Sound sound = new Sound( 1 );
		private GraphicsDevice savedDevice;
		private ContentManager savedManager;
		private float timer;
		float timeTillExplosion = 15;
		Rectangle tremor = new Rectangle();


		public Ending( GraphicsDevice theDevice, ContentManager theLoader, Game game ) {

			//Load textures and assign other vars:
			character = theLoader.Load<Texture2D>( "general" );
			buildings = theLoader.Load<Texture2D>( "buildings" );
			skySoviet = theLoader.Load<Texture2D>( "sky" );
			blueSky = theLoader.Load<Texture2D>( "blueSky" );
			fontStampLarge = theLoader.Load<SpriteFont>( "fontStampLarge" );
			punkSmall = theLoader.Load<SpriteFont>( "punkSmall" );
			// The sprite is drawn with its origin at bottom centre, so charPosition is the
			// character's feet.
			charPosition = new Vector2( 600 + character.Width/2, character.Height + 200 );
			backgroundPosition = new Vector2( 0, -400 );
			skyPosition = new Vector2( 0, -200 );

			sound.newCue( 0, "LinkPopMenu" );

			smoke = new ExplosionSmokeParticleSystem( game, 10 );
			generator = new Random();

		}


		internal void Draw( SpriteBatch sBatch, float elapsed, GameTime gameTime ) {

			sBatch.Draw( blueSky, new Vector2( 0, 0 ), Color.White );
			sBatch.Draw( skySoviet, skyPosition, new Color( Color.White, skyVisibility ) );
			sBatch.Draw( buildings, backgroundPosition, new Color( red, 0, blue ) );

			// The bottom-centre origin makes charRotation tilt the sprite about its feet.
			sBatch.Draw( character,
				charPosition,
				null,
				new Color( ( byte )25, ( byte )25, ( byte )25 ),
				charRotation,
				new Vector2( character.Width/2f, character.Height ),
				1f,
				SpriteEffects.None,
				1f );

			//Copied so we can control alpha levels:
			String header = "VICTORY";
			// Centred on x = 640 by subtracting half the measured width; the grey copy drawn first
			// at +3,+3 is a shadow under the blue text.
			sBatch.DrawString( fontStampLarge, header, new Vector2( 640 - fontStampLarge.MeasureString( header ).X/2 + 3, 103 ), new Color( ( byte )200, ( byte )200, ( byte )200, victoryAlpha ) );
			sBatch.DrawString( fontStampLarge, header, new Vector2( 640 - fontStampLarge.MeasureString( header ).X/2, 100 ), new Color( ( byte )0, ( byte )70, ( byte )150, victoryAlpha ) ); //strokeColour

			//QUOTE:
			String[] quoteLines = quote.Split( '\r' );
			// Each '\r'-separated line is centred on its own, placed one LineSpacing below the
			// previous line from y = 200, with a shadow 2 px down and right.
			for ( int x = 0; x < quoteLines.Length; x++ ) {

				sBatch.DrawString( punkSmall, quoteLines[x], new Vector2( 640 - punkSmall.MeasureString( quoteLines[x] ).X/2 + 2, 202 + punkSmall.LineSpacing * x ), new Color( (byte)0, (byte)10, (byte)20, quoteAlpha ) ); //Shadow
				sBatch.DrawString( punkSmall, quoteLines[x], new Vector2( 640 - punkSmall.MeasureString( quoteLines[x] ).X/2, 200 + punkSmall.LineSpacing * x ), new Color( (byte)200, (byte)210, (byte)220, quoteAlpha ) );
			}

			smoke.Draw( gameTime );

		}
		internal Game1.Mode Update( float elapsed, GameTime gameTime ) {


			Game1.Mode returnMode = Game1.Mode.Ending;
			timer += elapsed;
			// Input runs before the animation step, so a skip press sets the end values before
			// this frame's animation runs.
			returnMode = updateKeyboard( elapsed );
			UpdateEndingActions( elapsed );

			//updating GameComponents:
			smoke.Update( gameTime );


			return returnMode;
		}

		private Game1.Mode updateKeyboard( float elapsed ) {


			KeyboardState kb = Keyboard.GetState();
			GamePadState gamePad = GamePad.GetState( general.controllerInUse );

			// Exit is accepted only after 32 seconds; it stops cue 0 and hands over to the credits
			// mode.
			if ( timer > 32 ) {
				if ( gamePad.IsButtonDown( Buttons.A ) || gamePad.IsButtonDown( Buttons.X ) || gamePad.IsButtonDown( Buttons.B ) || gamePad.IsButtonDown( Buttons.Y ) || gamePad.IsButtonDown( Buttons.Start ) || kb.IsKeyDown( Keys.Z ) ) {
					sound.stopCue( 0 );
					return Game1.Mode.Credits;
				}
			}

			// Skip sets timer to 31; because this runs every frame, holding Start keeps timer near
			// 31, so exit becomes possible about one second after release.
			if ( gamePad.IsButtonDown( Buttons.Start ) || kb.IsKeyDown( Keys.X )  ) {
				timer = 31;
				red = 0;
				blue = 255;
				skyVisibility = 0;
				victoryAlpha = 255;
				quoteAlpha = 255;
				charPosition.Y = -1000;
				backgroundPosition.Y = -309.80365f;
			}
			return Game1.Mode.Ending;

		}


		/// <summary>
		/// Each step moves by a fixed amount per call rather than scaling by elapsed, while the
		/// windows are measured in timer seconds.
		/// </summary>
		private void UpdateEndingActions( float elapsed ) {

			int shakeSize = 2;
			if ( timer < 5 ) {
				charPosition.Y -= 0.5f;
				backgroundPosition.Y -= 0.2f;
			} else if ( ( timer > 6 && timer < 7 ) || ( timer > 8 && timer < 9 ) || ( timer > 10 && timer < 11 ) || timer > 13 ) { //Shake..
				// shakeSize/2 is integer division giving 1, so each axis jitters by a random
				// amount in [-1, 1).
				charPosition = new Vector2( ( float )( charPosition.X + generator.NextDouble()*shakeSize - shakeSize/2 ), ( float )( charPosition.Y + generator.NextDouble()*shakeSize - shakeSize/2 ) );
			}

			if ( timer > 13 && timer < 24 ) {
				// Tilt stops near -0.2 radians, changing by 0.002 per call.
				if ( charRotation > -0.2 ) {
					charRotation -= 0.002f;
				}

				charPosition.Y += 1.5f;

				// Smoke is emitted at two fixed points only while the sprite's top is still at or
				// above y = 720.
				if ( charPosition.Y <= 720 + character.Height ) {
					smoke.AddParticles( new Vector2( 950, 720 ) );
					smoke.AddParticles( new Vector2( 1020, 700 ) );
				}
			}

			if ( timer > 20 && timer < 25 ) {
				backgroundPosition.Y += 0.5f;
				skyPosition.Y -= 0.1f;
				if ( red > 0 ) {
					red--;
				}
				if ( blue < 255 ) {
					blue++;
				}
				if ( skyVisibility > 0 ) {
					skyVisibility--;
				}
			}
			// The heading fades in after 28 s and the quote after 30 s, one alpha step per call,
			// so each takes 255 calls.
			if ( timer > 28 && victoryAlpha < 255 ) {
				victoryAlpha++;
			}
			if ( timer > 30 && quoteAlpha < 255 ) {
				quoteAlpha++;
			}
		}
	}
}
