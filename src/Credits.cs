/*
 * Shows the credits screen as one full-screen background while polling keyboard and gamepad for a
 * one-item menu. Each frame Update sets the signed-in gamer's presence, reads input through
 * updateKeyboard, restarts music cue 0 under its own name whenever it stops, and turns any confirm
 * or back press into a switch to the high-score mode. Across frames, updateKeyboard uses the
 * lastKeyPressed, lastButtonPressed and held-time fields to debounce input, so a press acts once
 * until it is released or held long enough to repeat.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

namespace LinkPop {

	public class Credits {
		List<string> menuItems = new List<string>();
		/// <summary>
		/// Starts as Z and A so a confirm still held from the previous screen is ignored until both
		/// are released.
		/// </summary>
		Keys lastKeyPressed = Keys.Z;
		Buttons lastButtonPressed = Buttons.A;
		/// <summary>
		/// Seconds since the last input poll; updateKeyboard acts on input only once this passes
		/// 0.1 s.
		/// </summary>
		float mButtonElapsed = 0;
		float buttonCoolOff = 0;
		int selectedItem = 0;
		/// <summary>
		/// Seconds the remembered key or button has been held; past 0.7 s the memory is cleared so
		/// a held input repeats.
		/// </summary>
		float mButtonHeldElapsed = 0;
		float xDeadZone = 0.5f;
		/// <summary>
		/// Left-stick Y of at least 0.5 counts as up, and at most -0.5 as down.
		/// </summary>
		float yDeadZone = 0.5f;

		Vector2 screenSize;
		Sound menuMusic;
		Random rand = new Random();
		SpriteFont Font1;
		Vector2 FontPos;
		Texture2D pointer;
		Color pointerCol = Color.White;
		Texture2D background;
		/// <summary>
		/// When this is Main_Menu, the music keeps playing after this screen is left.
		/// </summary>
		public Game1.Mode startMode = Game1.Mode.Instructions;

		public Credits( Game game, Sound soundPlayer ) {


			ContentManager content = new ContentManager( game.Services );

			content.RootDirectory = "Content";

			pointer = content.Load<Texture2D>( @"point" );
			background = content.Load<Texture2D>( @"credits" );

			menuMusic = soundPlayer;

			Font1 = content.Load<SpriteFont>( @"h1" );

			FontPos = new Vector2( 640, 510 );


			menuItems.Add( "Continue" );

			screenSize.X = 1280;
			screenSize.Y = 720;
			// rand.Next(255) gives 0 to 254 for each channel.
			pointerCol = new Color( ( byte )rand.Next( 255 ), ( byte )rand.Next( 255 ), ( byte )rand.Next( 255 ) );

		}

		internal Game1.Mode Update( float elapsed ) {
			if ( Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[general.controllerInUse] != null ) {
				Gamer.SignedInGamers[general.controllerInUse].Presence.PresenceMode = GamerPresenceMode.WatchingCredits;
			}

			if ( buttonCoolOff <= 10 ) {
				buttonCoolOff += elapsed;
			}
			int result = updateKeyboard( elapsed );
			// Restarting cue 0 with the same name whenever it stops keeps the music looping.
			if ( menuMusic.getCue(0).IsPlaying == false ) {
				String songName = menuMusic.getCue(0).Name;
				menuMusic.newCue( 0, songName );
			}
			// updateKeyboard returns -1 when nothing was confirmed; any other value (the selected
			// index, always 0 with one item) leaves the screen.
			if ( result != -1 ) {
				if ( startMode != Game1.Mode.Main_Menu ) {
					menuMusic.stopCue( 0 );
				}
				return Game1.Mode.High_Score;
			}
			return Game1.Mode.Credits;
		}
		internal void Draw( SpriteBatch spriteBatch ) {

			spriteBatch.Draw( background, new Rectangle( 0, 0, background.Width, background.Height ), Color.White );
		}

		private int updateKeyboard( float elapsed ) {
			KeyboardState kb = Keyboard.GetState();
			GamePadState gamePad = GamePad.GetState( general.controllerInUse );

			mButtonElapsed += elapsed;
			// For example, holding Down keeps it remembered for 0.7 s; it is then cleared, the
			// next 0.1 s poll acts again and re-arms, so a held direction repeats about every 0.7
			// s.
			if ( ( kb.IsKeyUp( lastKeyPressed ) && gamePad.IsButtonUp( lastButtonPressed ) ) || mButtonHeldElapsed > 0.7f ) {

				lastKeyPressed = Keys.None;
				lastButtonPressed = Buttons.BigButton;
			}

			if ( kb.IsKeyDown( lastKeyPressed ) || gamePad.IsButtonDown( lastButtonPressed ) ) {
				mButtonHeldElapsed += elapsed;
			} else {
				mButtonHeldElapsed = 0;
			}

			if ( mButtonElapsed > 0.1 ) {
				mButtonElapsed = 0f;
				if ( kb.IsKeyDown( Keys.Up ) || gamePad.IsButtonDown( Buttons.DPadUp ) || gamePad.ThumbSticks.Left.Y >= yDeadZone ) {
					if ( lastKeyPressed != Keys.Up && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftStick ) {
						if ( selectedItem > 0 ) {
							selectedItem--;
						} else {
							// Wraps to the last item; with a single item, both Up and Down leave
							// selectedItem at 0.
							selectedItem = menuItems.Count - 1;
						}
						lastKeyPressed = Keys.Up;
						lastButtonPressed = Buttons.DPadUp;
						pointerCol = new Color( ( byte )rand.Next( 255 ), ( byte )rand.Next( 255 ), ( byte )rand.Next( 255 ) );
					}
				}
				if ( kb.IsKeyDown( Keys.Down ) || gamePad.IsButtonDown( Buttons.DPadDown ) || gamePad.ThumbSticks.Left.Y <= -yDeadZone ) {
					if ( lastKeyPressed != Keys.Down && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftStick ) {
						if ( selectedItem < menuItems.Count - 1 ) {
							selectedItem++;
						} else {
							selectedItem = 0;
						}
						lastKeyPressed = Keys.Down;
						lastButtonPressed = Buttons.DPadDown;
						pointerCol = new Color( ( byte )rand.Next( 255 ), ( byte )rand.Next( 255 ), ( byte )rand.Next( 255 ) );
					}
				}

				//Continue:
				if ( kb.IsKeyDown( Keys.Z ) || gamePad.IsButtonDown( Buttons.A ) ) {
					// Both remembered values must differ, so a confirm is refused while either Z
					// or A is still remembered.
					if ( lastKeyPressed != Keys.Z && lastButtonPressed != Buttons.A ) {
						lastKeyPressed = Keys.Z;
						lastButtonPressed = Buttons.A;
						return selectedItem;
					}
				}

				// Back also returns the selection, so Update treats it the same as Continue.
				if ( kb.IsKeyDown( Keys.X ) || gamePad.IsButtonDown( Buttons.B ) ) {
					if ( lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B ) {
						lastKeyPressed = Keys.X;
						lastButtonPressed = Buttons.B;
						return selectedItem;
					}
				}

				if ( kb.IsKeyDown( Keys.Y ) || gamePad.IsButtonDown( Buttons.Y ) ) {
					if ( lastKeyPressed != Keys.Y && lastButtonPressed != Buttons.Y ) {
						// The marketplace needs player one signed in to Live; otherwise the
						// sign-in guide is requested with one pane and no online-only limit.
						if ( Gamer.SignedInGamers[PlayerIndex.One] != null && Gamer.SignedInGamers[PlayerIndex.One].IsSignedInToLive ) {
							Guide.ShowMarketplace( general.controllerInUse );
						} else {
							ConfirmSignInAccepted();
						}
						lastKeyPressed = Keys.Y;
						lastButtonPressed = Buttons.Y;
					}
				}

				// Escape and Back are only remembered, not acted on, so this path still returns
				// -1.
				if ( kb.IsKeyDown( Keys.Escape ) || gamePad.IsButtonDown( Buttons.Back ) ) {
					lastKeyPressed = Keys.Escape;
					lastButtonPressed = Buttons.Back;
				}
			}

			return -1;

		}

		public void resetCooloff() {
			buttonCoolOff = 0;

		}

		private void ConfirmSignInAccepted() {
			// ShowSignIn is only called while no Guide is already on screen.
			if ( Guide.IsVisible == false ) {
				Guide.ShowSignIn( 1, false );
			}
		}
	}
}
