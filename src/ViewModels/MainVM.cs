/*
 * Holds two fixed lists of tab labels, built once in the constructor: one with order-status tabs
 * and one with favorite-category tabs, where each TabOption sets only its Name.
 */
using System.Collections.Generic;
using Velnobex.Models;

namespace Velnobex.ViewModels
{
	public class MainVM
	{
		public List<TabOption> TabOptions { get; set; }
		public List<TabOption> TabOptionsFavorites { get; set; }

		public MainVM()
		{
			TabOptions = new List<TabOption>
			{
				new TabOption
				{
					Name="En curso"
				},
				new TabOption
				{
					Name="Pasadas"
				},
				new TabOption
				{
					Name="Canceladas"
				},
			};

			TabOptionsFavorites = new List<TabOption>
			{
				new TabOption
				{
					Name="Tecnología"
				},
				new TabOption
				{
					Name="Restaurantes"
				},
				new TabOption
				{
					Name="Farmacia"
				},
				new TabOption
				{
					Name="Super"
				},
				new TabOption
				{
					Name="Belleza"
				},
			};
		}
	}
}
