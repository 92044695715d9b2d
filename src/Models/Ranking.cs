/*
 * Holds a list of Xamarin.Forms Image elements, which stays null until assigned.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Velnobex.Models
{
	public class Ranking
	{
		public List<Image> Stars { get; set; }
	}
}
