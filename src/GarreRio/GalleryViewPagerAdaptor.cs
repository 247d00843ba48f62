/*
 * A FragmentPagerAdapter whose pages are fragments kept in a list, in the order they were added.
 * Count and GetItem read that list directly.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V13.App;
using Android.Graphics;
using Android.Views;


namespace SelreBex.GarreRio
{
	public class GalleryViewPagerAdaptor : FragmentPagerAdapter
	{
		readonly List<Fragment> _FragmentList = new List<Fragment>();

		public GalleryViewPagerAdaptor(FragmentManager fm) : base (fm)
		{
		}

		#region implemented abstract members of PagerAdapter

		public override int Count
		{
			get 
			{
				return _FragmentList.Count;
			}
		}

		#endregion


		public override Fragment GetItem (int position)
		{
			return _FragmentList[position];
		}

		public void AddFragment(GalleryViewPagerFragment fragment)
		{
			_FragmentList.Add(fragment);
		}

		/// <summary>
		/// Builds a GalleryViewPagerFragment from the view factory, the local flag and the gallery
		/// name, then appends it as the last page.
		/// </summary>
		public void AddFragmentView(Func<LayoutInflater, ViewGroup, Bundle, View> viewFactory, bool isLocal, string galleryName)
		{
			_FragmentList.Add(new GalleryViewPagerFragment(viewFactory, isLocal, galleryName));
		}
	}

}
