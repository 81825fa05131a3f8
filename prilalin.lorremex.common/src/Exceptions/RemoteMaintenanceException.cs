/*
 * Marks a wrapped exception as remote maintenance, the counterpart of the local variant.
 */
using System;

namespace prilalin.lorremex.common.Exceptions;
public class RemoteMaintenanceException(Exception exception) : MaintenanceException(exception);
