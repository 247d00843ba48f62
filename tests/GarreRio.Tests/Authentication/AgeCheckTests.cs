/*
 * Drives AuthenticationManager's age check through a fake view that answers at once. It shows that
 * the kept birthdate carries over to managers built later, which neither prompt again nor change
 * the verdict. Each test starts from FreshManager so that an earlier answer does not leak in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelreBex.AuthenticationManagerXamarin;
using SelreBex.ValdaLio.Gallery;
using Xunit;

namespace GarreRio.Tests.Authentication
{
	/// <summary>
	/// Sharing to the public gallery needs a minimum age: the birthdate is asked once and kept, and
	/// a user too young never gets past the check, but still deletes a capture never published.
	/// </summary>
	public class AgeCheckTests
	{
		const int MinimumAge = 13;

		/// <summary>
		/// Answers every prompt synchronously with Answer, so VerifyUserAge has decided before it
		/// returns. Prompts and Errors record what the manager asked and what it refused.
		/// </summary>
		class AgeView : IAgeVerificationView
		{
			public DateTime Answer;
			public int Prompts;
			public List<string> Errors = new List<string>();

			public void PromptUserForAge(string message, Action<DateTime> result)
			{
				Prompts++;
				result(Answer);
			}

			public void ShowMinimumAgeErrorMessage(string title, string message)
			{
				Errors.Add(message);
			}
		}

		/// <summary>
		/// A throwaway manager overwrites the kept birthdate with DateTime.MaxValue before the
		/// returned one is built, and the tests expect that returned manager to prompt again.
		/// </summary>
		static AuthenticationManager FreshManager(bool requiresAgeVerification)
		{
			new AuthenticationManager("app-id", requiresAgeVerification, MinimumAge).UserBirthdate = DateTime.MaxValue;
			return new AuthenticationManager("app-id", requiresAgeVerification, MinimumAge);
		}

		[Fact]
		public void TooYoungIsRefusedAndStaysRefused()
		{
			// Born 12 years ago today, which is one year under the minimum of 13.
			var view = new AgeView { Answer = DateTime.Today.AddYears(-(MinimumAge - 1)) };
			var passed = 0;

			FreshManager(true).VerifyUserAge(view, () => passed++);
			// A new manager reuses the kept birthdate, which gives one prompt but two refusals.
			new AuthenticationManager("app-id", true, MinimumAge).VerifyUserAge(view, () => passed++);

			Assert.Equal(0, passed);
			Assert.Equal(1, view.Prompts);
			Assert.Equal(2, view.Errors.Count);
			Assert.Contains("13", view.Errors[0]);
		}

		[Fact]
		public void BirthdayReachingTheMinimumAgeStillToComeIsRefused()
		{
			// Born 13 years ago tomorrow: the 13th birthday is still a day away, so the age is 12.
			var view = new AgeView { Answer = DateTime.Today.AddYears(-MinimumAge).AddDays(1) };
			var passed = 0;

			FreshManager(true).VerifyUserAge(view, () => passed++);

			Assert.Equal(0, passed);
			Assert.Single(view.Errors);
		}

		[Fact]
		public void OldEnoughOnTheBirthdayPassesAndIsNotAskedAgain()
		{
			// Exactly 13 today counts as old enough.
			var view = new AgeView { Answer = DateTime.Today.AddYears(-MinimumAge) };
			var passed = 0;

			FreshManager(true).VerifyUserAge(view, () => passed++);
			var later = new AuthenticationManager("app-id", true, MinimumAge);
			later.VerifyUserAge(view, () => passed++);

			Assert.Equal(2, passed);
			Assert.Equal(1, view.Prompts);
			Assert.Empty(view.Errors);
			Assert.True(later.HasUserBeenPromptedForAge());
		}

		[Fact]
		public void NeverPublishedCaptureIsDeletedWithoutAgeTeamOrSignIn()
		{
			var dir = Temp.Folder("gallery");
			var gallery = new GalleryManager(FreshManager(true), "NCAAF", "secret", dir);
			var item = gallery.AddLocalGalleryItem(GalleryMediaType.Image, Temp.Jpeg(), new List<string>(), null);

			Assert.True(gallery.DeleteLocalGalleryItem(item).Result);
			Assert.Empty(Directory.GetFiles(dir));
			Assert.Empty(gallery.LocalGalleryItems);
			// Directory.Delete is not recursive here, so it also fails if any file was left
			// behind.
			Directory.Delete(dir);
		}

		[Fact]
		public void WithoutAgeVerificationNothingIsAsked()
		{
			var view = new AgeView { Answer = DateTime.Today };
			var passed = 0;

			// With verification off, the continuation runs at once and the view is never used.
			FreshManager(false).VerifyUserAge(view, () => passed++);

			Assert.Equal(1, passed);
			Assert.Equal(0, view.Prompts);
			Assert.Empty(view.Errors);
		}
	}
}
