/*
 * Each test drives the PatSearch form through its private controls. xUnit builds a new instance of
 * the class for each test, so the constructor resets the KIDCOM table to four known patients every
 * time. A test fills the criteria, clicks a button inside Ui.Answering, which answers and records
 * any message boxes. It then checks the rows in ResultsList, the files the form writes in the
 * current directory (skinput.txt, skpats.txt) and the message that a PracticeProgram socket
 * receives. A PracticeProgram is created before the form acts so that its socket already exists
 * when the form posts.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Npgsql;
using Xunit;

namespace PatSrch.Tests
{
	// Runs against the database that db/setup makes; each test empties the patient table first.
	public class DatabaseTests
	{
		/// <summary>
		/// Key given to Encript.encrypt and Decript.decrypt to build and read the encrypted texts
		/// that these tests compare.
		/// </summary>
		const string KEY = "ENCRYPTION_KEY_PLACEHOLDER";

		public DatabaseTests()
		{
			using (var db = new NpgsqlConnection("Host=localhost;Database=kidcom;Username=kidcom;Password=kidcom"))
			{
				db.Open();
				// Three last names start with SMI, to test prefix matching. History number 42
				// tests zero padding to eight digits. The NULL street and the empty city test how
				// the address column is joined.
				new NpgsqlCommand(@"DELETE FROM KIDCOM;
					INSERT INTO KIDCOM VALUES
					(90000001, 0, 77, 'SMITH', 'JOHN', 'M', '1990-03-05', 'ELM ST', 'SPRINGFIELD', '1960-01-02', NULL, '2026-12-01'),
					(90000002, 5, NULL, 'SMITHERS', 'ANNA', 'F', '1985-06-07', NULL, 'SHELBYVILLE', NULL, NULL, NULL),
					(90000003, NULL, NULL, 'SMITH', 'ADAM', 'M', '1990-11-30', 'OAK ST', '', NULL, NULL, NULL),
					(42, NULL, NULL, 'JONES', 'AMY', 'F', '1990-03-05', 'MAIN RD', 'OGDENVILLE', NULL, NULL, NULL)", db).ExecuteNonQuery();
			}
		}

		static PatSearch Open()
		{
			var form = new PatSearch();
			// No box while showing means the settings in windent.ini connected.
			Assert.Empty(Ui.Answering(form.Show));
			return form;
		}

		static T Get<T>(PatSearch form, string name) { return (T)Ui.Field(form, name); }

		static void Click(PatSearch form, string button) { Get<Button>(form, button).PerformClick(); }

		static ListView Results(PatSearch form) { return Get<ListView>(form, "ResultsList"); }

		// Sets the criteria as a user types them, runs the search and gives the rows it shows.
		static string[] Find(PatSearch form, string history = "", string last = "", string first = "", string sex = "",
			string year = "", DateTime? from = null, DateTime? to = null)
		{
			Get<TextBox>(form, "HistoryNumber").Text = history;
			Get<TextBox>(form, "LastName").Text = last;
			Get<TextBox>(form, "FirstName").Text = first;
			Get<TextBox>(form, "BirthYear").Text = year;
			// An empty sex leaves both buttons unchecked, so sex is not a criterion.
			Get<RadioButton>(form, "Male").Checked = sex == "M";
			Get<RadioButton>(form, "Female").Checked = sex == "F";
			Pick(Get<DateTimePicker>(form, "FromBirthDate"), from);
			Pick(Get<DateTimePicker>(form, "ToBirthDate"), to);
			// A valid search must raise no box; check failures are tested with Ui.Answering
			// directly.
			Assert.Empty(Ui.Answering(() => Click(form, "Search")));
			// Cells are joined in the list's column order: last, first, birth year, month-day,
			// address, history number.
			return Results(form).Items.Cast<ListViewItem>()
				.Select(row => string.Join("|", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text))).ToArray();
		}

		static void Pick(DateTimePicker picker, DateTime? day)
		{
			// With no day, the value stays as it is and only Checked is cleared, which marks the
			// picker as unused.
			picker.Value = day ?? picker.Value;
			picker.Checked = day != null;
		}

		/// <summary>
		/// Column 5 holds the history number, which may end in '*'.
		/// </summary>
		static string Number(string row) { return row.Split('|')[5]; }

		[Fact]
		public void ShippedSettingsConnectAndCancelCloses()
		{
			PatSearch form = Open();
			Assert.True(form.Visible);
			Click(form, "Cancel");
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void FailedConnectionOffersThePracticeProgram()
		{
			// This copy of windent.ini has the password replaced by the encryption of "wrong". The
			// test then changes the current directory so the form reads this copy and writes its
			// files there; finally restores the directory for later tests.
			string home = Directory.GetCurrentDirectory();
			string dir = Path.Combine(Path.GetTempPath(), "patsrch-badpassword");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "windent.ini"), File.ReadAllText("windent.ini")
				.Replace("OthDbPassword=2E272731363D", "OthDbPassword=" + Encript.encrypt("wrong", KEY)));
			Directory.SetCurrentDirectory(dir);
			try
			{
				using (var practice = new PracticeProgram())
				{
					var form = new PatSearch();
					// "OK" dismisses the connection error; "Yes" accepts the offer to search the
					// practice program.
					var boxes = Ui.Answering(form.Show, "OK", "Yes");
					Assert.Contains("Npgsql.PostgresException", boxes[0]);
					Assert.Equal("KIDCOM connection may be offline - search Power Practice?", boxes[1]);
					// With no criteria, each name field is 31 NULs, the sex is a space and the
					// history number is eight zeros. No date part follows, because no picker was
					// checked.
					Assert.Equal(new string('\0', 62) + " 00000000\0\n", File.ReadAllText("skinput.txt"));
					Assert.Equal("4503 0 0", practice.NextMessage());
					Assert.True(form.IsDisposed);
				}
			}
			finally { Directory.SetCurrentDirectory(home); }
		}

		[Fact]
		public void SearchNarrowsByEachCriterionAndLaysOutTheRows()
		{
			using (PatSearch form = Open())
			{
				// Street and city join with ", " and a NULL street leaves the city alone; an empty
				// city leaves the street alone. Only 90000002, whose second value is neither 0 nor
				// NULL, gets '*' and a blue number, checked on the next line.
				Assert.Equal(new[] { "SMITH|JOHN|1990|MAR-05|ELM ST, SPRINGFIELD|90000001", "SMITH|ADAM|1990|NOV-30|OAK ST|90000003",
					"SMITHERS|ANNA|1985|JUN-07|SHELBYVILLE|90000002*" }, Find(form, last: "SMI"));
				Assert.Equal(Color(form, 2), System.Drawing.Color.Blue);
				// The typed leading zeros still match the stored 42.
				Assert.Equal(new[] { "JONES|AMY|1990|MAR-05|MAIN RD, OGDENVILLE|00000042" }, Find(form, history: "00000042"));
				Assert.Equal(new[] { "90000001", "90000003" }, Find(form, sex: "M", year: "1990").Select(Number));
				Assert.Equal(new[] { "90000002*" }, Find(form, last: "SMI", sex: "F").Select(Number));
				// The first name is matched as a prefix: AMY, ADAM and ANNA.
				Assert.Equal(new[] { "00000042", "90000003", "90000002*" }, Find(form, first: "A").Select(Number));
				Assert.Equal(new[] { "00000042", "90000001", "90000003" }, Find(form, year: "1990").Select(Number));
				// With only From checked, only births on that exact day match: ADAM, born later in
				// 1990, is left out. A checked To turns it into a range, as the next line shows.
				Assert.Equal(new[] { "00000042", "90000001" }, Find(form, from: new DateTime(1990, 3, 5)).Select(Number));
				Assert.Equal(new[] { "90000003" }, Find(form, from: new DateTime(1990, 3, 6), to: new DateTime(1990, 12, 31)).Select(Number));
			}
		}

		static System.Drawing.Color Color(PatSearch form, int row) { return Results(form).Items[row].SubItems[5].ForeColor; }

		[Fact]
		public void SearchChecksTheCriteriaBeforeItQueries()
		{
			using (PatSearch form = Open())
			{
				Find(form, last: "SMI");
				Get<TextBox>(form, "LastName").Text = "";
				// The pickers are still unchecked from Find, so clearing the last name leaves no
				// criterion.
				Assert.Equal(new[] { "Please enter a search criteria" }, Ui.Answering(() => Click(form, "Search")));
				Pick(Get<DateTimePicker>(form, "FromBirthDate"), new DateTime(1991, 1, 1));
				Pick(Get<DateTimePicker>(form, "ToBirthDate"), new DateTime(1990, 1, 1));
				Assert.Equal(new[] { "Invalid Date Range entered. From-Date must be less than To-Date" },
					Ui.Answering(() => Click(form, "Search")));
				// Neither failed check clears the earlier three rows or runs a query.
				Assert.Equal(3, Results(form).Items.Count);
			}
		}

		[Fact]
		public void NoMatchHandsTheCriteriaToThePracticeProgram()
		{
			using (var practice = new PracticeProgram())
			{
				PatSearch form = Open();
				Get<TextBox>(form, "LastName").Text = "NOBODY";
				Get<TextBox>(form, "FirstName").Text = "X";
				Get<TextBox>(form, "HistoryNumber").Text = "123";
				Get<RadioButton>(form, "Female").Checked = true;
				Pick(Get<DateTimePicker>(form, "FromBirthDate"), new DateTime(1985, 6, 7));
				Assert.Equal(new[] { "No matches found in KIDCOM - search Power Practice?" }, Ui.Answering(() => Click(form, "Search"), "Yes"));
				// C# has no octal escapes, so "\006" is NUL followed by "06". The record is last
				// name and first name padded with NULs to 31 characters each, the sex, the
				// eight-digit history number and a NUL. Then come the From date as year, month and
				// day, each ended by NUL, and a newline.
				Assert.Equal("NOBODY" + new string('\0', 25) + "X" + new string('\0', 30) + "F00000123\0" + "1985\006\007\0\n",
					File.ReadAllText("skinput.txt"));
				// A search handed over sends 4503; a chosen patient, below, sends 4501.
				Assert.Equal("4503 0 0", practice.NextMessage());
				Assert.True(form.IsDisposed);
			}
		}

		[Fact]
		public void OkHandsTheChosenPatientRecordToThePracticeProgram()
		{
			using (var practice = new PracticeProgram())
			{
				PatSearch form = Open();
				Find(form, last: "SMI");
				Results(form).Items[0].Selected = true;
				Assert.Empty(Ui.Answering(() => Click(form, "OK")));
				// The record is fixed width: numbers as eight digits, names, street and city
				// right-padded with spaces, dates as yyyyMMdd with the NULL date as eight zeros.
				// Birth date and two of the dates appear again at the end.
				Assert.Equal("90000001" + "00000000" + "00000000" + "SMITH".PadRight(30) + "JOHN".PadRight(30) + "M" + "19900305"
					+ "ELM ST".PadRight(40) + "SPRINGFIELD".PadRight(30) + "19600102" + "00000000" + "20261201"
					+ "19900305" + "19600102" + "20261201", Decript.decrypt(File.ReadAllText("skpats.txt").Trim(), KEY));
				Assert.Equal("4501 0 0", practice.NextMessage());
				Assert.True(form.IsDisposed);
			}
		}

		[Fact]
		public void DoubleClickHandsTheRowWithAnOldHistoryNumber()
		{
			using (var practice = new PracticeProgram())
			{
				PatSearch form = Open();
				Find(form, last: "SMITHERS");
				Results(form).Items[0].Selected = true;
				// Raises the same event a real double click would; the selected row is handed over
				// as OK does.
				Assert.Empty(Ui.Answering(() => Ui.Call(Results(form), typeof(Control), "OnDoubleClick", EventArgs.Empty)));
				// The second field carries 5 from this patient's row as 00000005.
				Assert.StartsWith("90000002" + "00000005" + "00000000" + "SMITHERS",
					Decript.decrypt(File.ReadAllText("skpats.txt").Trim(), KEY));
				Assert.Equal("4501 0 0", practice.NextMessage());
				Assert.True(form.IsDisposed);
			}
		}

		[Fact]
		public void ClearEmptiesTheCriteriaAndTheResults()
		{
			using (PatSearch form = Open())
			{
				// The same day in From and To is an inclusive one-day range, so only JOHN matches.
				Find(form, history: "90000001", last: "SMITH", first: "JOHN", from: new DateTime(1990, 3, 5), to: new DateTime(1990, 3, 5));
				Assert.Single(Results(form).Items);
				Click(form, "Clear");
				Assert.All(new[] { "HistoryNumber", "LastName", "FirstName" }, box => Assert.Equal("", Get<TextBox>(form, box).Text));
				Assert.False(Get<DateTimePicker>(form, "FromBirthDate").Checked || Get<DateTimePicker>(form, "ToBirthDate").Checked);
				Assert.Empty(Results(form).Items);
				// Clear empties the rows but keeps the six column headers.
				Assert.Equal(6, Results(form).Columns.Count);
			}
		}
	}
}
