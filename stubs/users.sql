-- Stand-in for the user store of the Dorrevio sign-in service: a user name and a crypt() hash of its password.
CREATE EXTENSION IF NOT EXISTS pgcrypto;

CREATE TABLE IF NOT EXISTS users (
	username text PRIMARY KEY,
	password_hash text NOT NULL
);
