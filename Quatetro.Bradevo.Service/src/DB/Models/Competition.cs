/*
 * Plain record pairing a numeric Id with a competition identifier.
 */
namespace Quatetro.Bradevo.Service.DB.Models
{
	public class Competition
	{
		public int Id { get; set; }
		public string CompetitionIdentifier { get; set; }
	}
}
