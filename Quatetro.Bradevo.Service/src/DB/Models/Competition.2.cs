/*
 * Plain data holder pairing a competition's numeric Id with its identifier string.
 */
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;

namespace Quatetro.Bradevo.Service.DB.Models
{
  public class Competition
  {
    public int Id { get; set; }

    public string CompetitionIdentifier { get; set; }
  }
}
