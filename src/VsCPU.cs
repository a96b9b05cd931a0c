/*
 * Drives the second player's grid with a computer opponent built on TwoPlayer. When no route is
 * pending and no drop is waiting, Update scans grid2 for empty cells whose neighbours meet a set
 * of rules. It picks an ordered run of those cells by reading the colours at y-1 and stores that
 * run as the route. On later frames, updateKeyboard2 replays the route: it moves playerPosition2
 * one column every half second and fires a connector when the cursor lines up. DropDownBlocks
 * resets the cursor and connector colour so planning starts over, and base.Update runs on every
 * frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;



namespace LinkPop {
	public class VsCPU : TwoPlayer {


		/// <summary>
		/// Seconds since the last computer step; a step is taken once this passes 0.5.
		/// </summary>
		float mButtonElapsed = 0;
		float mButtonHeldElapsed = 0;
		Keys lastKeyPressed;
		Buttons lastButtonPressed;
		/// <summary>
		/// Each entry's X is a target column; the front entry is removed once a connector has been
		/// fired there.
		/// </summary>
		List<Vector2> route = new List<Vector2>();
		int searchDirection = 1;
		Color? currentCol = null;

		public VsCPU( Game game ): base( game ) {

		}

		public override void Initialize() {
			base.Initialize();
		}

		public override Game1.Mode Update( GameTime gameTime ) {

			if ( route.Count == 0 && waitingToDrop == false ) {
				currentCol = null;
				removeAllConnectors( grid2, currentConnectorColour2 );
				// Array.Clone makes a shallow copy, so the concrete blocks placed during the scan
				// go into currentGrid and leave grid2 unchanged.
				PuzzleBlock[,] currentGrid = ( PuzzleBlock[,] )grid2.Clone();

				List<Vector2> unreachableBlocks = new List<Vector2>();

				// The scan runs column by column (x 0-8 outer, y 0-9 inner), so collected cells
				// are ordered by x, then y; each matching empty cell is filled in the copy, so
				// later checks treat it as occupied.
				for ( int x = 0; x < 9; x++ ) {
					for ( int y = 0; y < 10; y++ ) {
						if ( grid2[x, y] == null ) {
							// First rule: the y-1 cell in the copy holds a non-connector block.
							if ( y > 0 && currentGrid[x, y - 1] != null && currentGrid[x, y - 1].isConnector == false ) {
								unreachableBlocks.Add( new Vector2( x, y ) );
								currentGrid[x, y] = new PuzzleBlock( null, true, Color.White, null, null, concreteTex ); //Concrete block:
								continue;
							} else if ( x > 0 && currentGrid[x - 1, y] != null && ( currentGrid[x - 1, y].isConnector == false || ( y > 0 && currentGrid[x, y - 1] != null && currentGrid[x, y - 1].isConnector && currentGrid[x - 1, y].isConnector == false ) ) ) { //Check block to the left
								// On row 0, a neighbour only counts once something has been
								// collected; e.g. an empty (3,0) beside a block at (2,0) is
								// skipped while the list is still empty.
								if ( ( y == 0 && unreachableBlocks.Count > 0 ) || y > 0 ) {
									unreachableBlocks.Add( new Vector2( x, y ) );
									currentGrid[x, y] = new PuzzleBlock( null, true, Color.White, null, null, concreteTex ); //Concrete block:
									continue;
								}
							} else if ( x < 8 && currentGrid[x + 1, y] != null && ( currentGrid[x + 1, y].isConnector == false || ( y > 0 && currentGrid[x, y - 1] != null && currentGrid[x, y - 1].isConnector && currentGrid[x + 1, y].isConnector == false ) ) ) { //Check right
								if ( ( y == 0 && unreachableBlocks.Count > 0 ) || y > 0 ) {
									unreachableBlocks.Add( new Vector2( x, y ) );
									currentGrid[x, y] = new PuzzleBlock( null, true, Color.White, null, null, concreteTex ); //Concrete block:
									continue;
								}
							} else if ( x > 0 && y > 0 && currentGrid[x, y - 1] != null && currentGrid[x, y - 1].isConnector && currentGrid[x - 1, y] != null && currentGrid[x - 1, y].isConnector ) {
								//Clear above
								unreachableBlocks.Add( new Vector2( x, y ) );
								currentGrid[x, y] = new PuzzleBlock( null, true, Color.White, null, null, concreteTex ); //Concrete block:
							} else if ( x < 8 && y > 0 && currentGrid[x, y - 1] != null && currentGrid[x, y - 1].isConnector && currentGrid[x + 1, y] != null && ( currentGrid[x + 1, y - 1] != null && currentGrid[x + 1, y - 1].isConnector == false ) ) {
								unreachableBlocks.Add( new Vector2( x, y ) );
								currentGrid[x, y] = new PuzzleBlock( null, true, Color.White, null, null, concreteTex ); //Concrete block:
							}

						}
					}

				}


				// right comes from the first cell with a block at y-1 and becomes the new
				// connector colour; left tracks the most recent y-1 colour.
				Color? left = null;
				Color? right = null;
				List<Vector2> route2 = new List<Vector2>();
				bool foundTransition = true;
				foreach ( Vector2 block in unreachableBlocks ) {

					bool continueLoop = false;
					if ( right == null && block.Y > 0 && grid2[( int )block.X, ( int )block.Y - 1] != null ) {
						right = grid2[( int )block.X, ( int )block.Y - 1].colour;
						// A first colour equal to the one already connected is dropped and that
						// cell is skipped, so a later cell supplies right.
						if ( currentConnectorColour2 != null && right == currentConnectorColour2 ) { //skip if already connected
							right = null;
							continueLoop = true;
						} else {
							currentConnectorColour2 = right;
						}
					}
					if ( continueLoop == false ) {
						// Both tests need block.Y of at least 2 and a known left; e.g. with left
						// and right both red, another red at y-1 clears route2 before this cell is
						// added.
						if ( ( block.Y - 1 > 0 && left != null ) && ( grid2[( int )block.X, ( int )block.Y - 1] != null && left == grid2[( int )block.X, ( int )block.Y - 1].colour && left == right ) ) {

							route2.Clear();
						} else if ( ( block.Y - 1 > 0 && left != null ) && ( grid2[( int )block.X, ( int )block.Y - 1] != null && left != grid2[( int )block.X, ( int )block.Y - 1].colour && right == grid2[( int )block.X, ( int )block.Y - 1].colour ) ) {
							route2.Add( block );
							foundTransition = true;
							break;
						}
						if ( ( block.Y - 1 > 0 ) && ( grid2[( int )block.X, ( int )block.Y - 1] != null ) ) {

							left = grid2[( int )block.X, ( int )block.Y - 1].colour;
						}
						route2.Add( block );
					}
				}
				if ( foundTransition ) {
					route = route2;
				}


			} else {
				updateKeyboard2( gameTime );
			}

			return base.Update( gameTime );
		}

		//Only 2 players supported!
		internal override void updateKeyboard2( GameTime elapsed ) {
			KeyboardState kb = Keyboard.GetState();
			GamePadState gamePad = GamePad.GetState( general.player1 );


			// A disconnected player1 pad forces the pause screen open, with Escape and Start
			// recorded as the last input and the pause timer zeroed.
			if ( gamePad.IsConnected == false ) {
				pause.show = true;
				pause.lastKeyPressed = Keys.Escape;
				pause.lastButtonPressed = Buttons.Start;
				pause.mButtonElapsed = 0f;
				lastKeyPressed = Keys.Escape;
				lastButtonPressed = Buttons.Start;
			}

			mButtonElapsed += ( float )elapsed.ElapsedGameTime.TotalSeconds;
			if ( ( kb.IsKeyUp( lastKeyPressed ) && gamePad.IsButtonUp( lastButtonPressed ) ) || mButtonHeldElapsed > 0.7f ) {

				lastKeyPressed = Keys.None;
				lastButtonPressed = Buttons.BigButton;
			}

			if ( kb.IsKeyDown( lastKeyPressed ) || gamePad.IsButtonDown( lastButtonPressed ) ) {
				mButtonHeldElapsed += ( float )elapsed.ElapsedGameTime.TotalSeconds;
			} else {
				mButtonHeldElapsed = 0;
			}
			// mButtonElapsed resets only when a step is taken, so after an idle stretch a new
			// route's first step happens on the next call.
			if ( mButtonElapsed > 0.5 ) {
				if ( route.Count > 0 && waitingToDrop == false ) {
					mButtonElapsed = 0f;

					int action = 0;
					// Example: cursor at 0 and target X = 3 gives three moves of +1, then a fire
					// on the fourth step, about 2 s in all.
					if ( playerPosition2 > route[0].X ) {
						action = -1;
					} else if ( playerPosition2 < route[0].X ) {
						action = 1;
					} else {
						action = 2;
					}


					if ( action == 2 ) {
						// The returned colour is kept as the connector colour, and popping the
						// target makes the next step aim at the following cell.
						currentConnectorColour2 = fireConnector( elapsed, grid2, playerPosition2, currentConnectorColour2 );
						route.RemoveAt( 0 );
						lastKeyPressed = Keys.Z;
					} else if ( action == 1 || action == -1 ) {
						playerPosition2 += action;
						lastKeyPressed = Keys.Right;
					}

				}


			}
		}
		public override Color? DropDownBlocks( PuzzleBlock[,] thisGrid, Color? thisCol ) {
			// The cursor restarts at column 0 and both colours are cleared, so the next plan does
			// not skip any colour as already connected.
			playerPosition2 = 0;
			currentCol = null;
			currentConnectorColour2 = null;
			return base.DropDownBlocks( thisGrid, thisCol );
		}
	}
}
