# Stands in for the script module the controller manager imports beside the storage toolkit; the program's scripts use nothing from it.
