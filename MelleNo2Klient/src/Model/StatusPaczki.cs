/*
 * Pairs a nullable package id with a nullable status string.
 */
namespace MelleNo2Klient.Model;

public class StatusPaczki
{
    public string? IdPaczki { get; set; }
    public string? Status { get; set; }
}
