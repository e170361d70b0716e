/*
 * Tests the parts of PatSearch that need no database. These are the encryption round trip, month
 * names and the history-number key filter. Also posting messages to the practice program's window,
 * through PracticeProgram sockets, and whether Main starts or refuses.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PatSrch.Tests
{
	public class PatSearchTests
	{
		const string KEY = "ENCRYPTION_KEY_PLACEHOLDER";

		[Fact]
		public void EncryptAndDecryptAreInverseAcrossKeyRotations()
		{
			// The output has two hex digits per input character; this fixed value pins the cipher.
			Assert.Equal("040F0213181115080E0F1E0A04181E110D000204090E0D0504130404", Encript.encrypt(new string('A', 28), KEY));
			// This text is more than twice the key's length, so the round trip runs past the end
			// of the key twice.
			string text = "SMITH                         JOHN      19900305 00001234 and more past two turns";
			Assert.Equal(text, Decript.decrypt(Encript.encrypt(text, KEY), KEY));
		}

		[Fact]
		public void GetMonthNameGivesShortAndLongNames()
		{
			using (var form = new PatSearch())
			{
				// GetMonthName takes the format as an int, hence the casts.
				Assert.Equal("MAR", form.GetMonthName(3, (int)enumMonthFormat.MONTH_SHORT));
				Assert.Equal("DECEMBER", form.GetMonthName(12, (int)enumMonthFormat.MONTH_LONG));
			}
		}

		[Fact]
		public void HistoryNumberTakesDigitsAndBackspaceOnly()
		{
			using (var form = new PatSearch())
			{
				var box = (TextBox)Ui.Field(form, "HistoryNumber");
				Assert.True(Type(box, Keys.A, 'a'));
				// Top-row and keypad digits and backspace must pass; the letter is dropped.
				Assert.False(Type(box, Keys.D7, '7'));
				Assert.False(Type(box, Keys.NumPad7, '7'));
				Assert.False(Type(box, Keys.Back, '\b'));
			}
		}

		// Sends a key to the box as the keyboard does; true when the box drops its character.
		static bool Type(TextBox box, Keys key, char c)
		{
			// KeyDown then KeyPress, in the keyboard's order, so either handler may do the
			// filtering.
			Ui.Call(box, typeof(Control), "OnKeyDown", new KeyEventArgs(key));
			var press = new KeyPressEventArgs(c);
			Ui.Call(box, typeof(Control), "OnKeyPress", press);
			return press.Handled;
		}

		[Fact]
		public void SendMsgToPowerPracticePostsToTheNewerWindowThenTheOlder()
		{
			using (var form = new PatSearch())
			{
				using (var practice = new PracticeProgram("frendclass"))
				{
					// With only the older class listening, the message goes there; once the newer
					// class exists, it gets the next one.
					Assert.Empty(Ui.Answering(() => form.SendMsgToPowerPractice(4501)));
					Assert.Equal("4501 0 0", practice.NextMessage());
					using (var practice32 = new PracticeProgram())
					{
						Assert.Empty(Ui.Answering(() => form.SendMsgToPowerPractice(4503)));
						Assert.Equal("4503 0 0", practice32.NextMessage());
					}
				}
				// With no listener left, the form shows a box instead of posting.
				Assert.Equal(new[] { "Power Practice is NOT running - cannot send message" },
					Ui.Answering(() => form.SendMsgToPowerPractice(4501)));
			}
		}

		[Fact]
		public void MainRefusesWithoutThePracticeProgram()
		{
			Assert.Equal(new[] { "Power Practice Professional must be running" },
				Ui.Answering(() => Ui.Call(null, typeof(PatSearch), "Main")));
		}

		[Fact]
		public void MainOpensTheSearchWindowBesideTheOlderPracticeProgram()
		{
			using (new PracticeProgram("frendclass"))
			using (var timer = new Timer { Interval = 100 })
			{
				PatSearch opened = null;
				// Closing the form once it shows ends the message loop Main runs, so the call
				// returns.
				timer.Tick += delegate
				{
					PatSearch form = Application.OpenForms.OfType<PatSearch>().FirstOrDefault(f => f.Visible);
					if (form != null)
						(opened = form).Close();
				};
				timer.Start();
				Assert.Empty(Ui.Answering(() => Ui.Call(null, typeof(PatSearch), "Main")));
				Assert.NotNull(opened);
			}
		}
	}
}
