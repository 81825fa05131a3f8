/*
 * User kind: 0 covers Privato and Customer, and 1 covers installer technicians.
 */
namespace prilalin.lorremex.common.Dtos;

public enum UserTypeDto
{
    Undefined = 0,
    Technician,
    Privato = Undefined,
    Installer = Technician,
    Customer = Undefined,
}
